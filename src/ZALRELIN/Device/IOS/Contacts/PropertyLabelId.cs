namespace ZALRELIN.Device.Base
{
    using System.Reflection;

    /// <summary>
    /// Contact low level object attribute/property label types.
    /// </summary>
    /// <remarks>Based on info from a file: "ContactsLabelConstants.txt".
    /// </remarks>    
    [Obfuscation]
    internal enum PropertyLabelId
    {
        /// <summary>
        /// Other starts at 0, so each later member's value is its position after Other; inserting
        /// or reordering members shifts every stored label id.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// No label id: what the mappings give for a name they don't know.
        /// </summary>
        None = Unknown,
        Other, // = 0
        /// <summary>
        /// A free (custom) label: its type is "other" and the label text is kept beside it.
        /// </summary>
        Free = Other,
        Home,
        Work,
        Mobile,
        Main,
        Homefax,
        Workfax,
        Otherfax,
        Pager,
        HomePage, // =9
        Anniversary,
        Birthday,
        iPhone, // = 12
        AssistantPhone, // = 13
        Radio, // = 14
        AIM, // = 15
        MSN, // = 16
        Yahoo, // = 17
        ICQ, // = 18
        Jabber, // = 19
        QQ, // = 20
        Skype, // = 21
        GoogleTalk, // = 22
        Facebook,  // = 23
        Gadu,  // = 24
        IM // = 25
    }
}

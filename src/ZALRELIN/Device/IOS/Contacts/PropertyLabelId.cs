namespace ZALRELIN.Device.IOS.Contacts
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
        Other, // = 0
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

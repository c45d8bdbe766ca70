using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Contacts
{
    /// <summary>
    /// Values are fixed numeric codes and must not be renumbered.
    /// </summary>
    internal enum PropertyKind
    {
        Unknown = -1,
        PhoneNumber = 3,
        EmailAddress = 4,
        StreetAddress = 5,
        Date = 12,
        IM = 13,
        RingTone = 16,
        Url = 22,
        RelatedName = 23,
        Social = 46,
        Email = EmailAddress,
        Address = StreetAddress,
        ContactDate = Date,
        InstantMessage = IM,
        PhoneRingtone = RingTone,
        WebsiteAddress = Url,
        SocialProfile = Social
    }
    internal enum AccountType
    {
        Phone = 0,
        iCloud = 1,
        Facebook = 2,
        Exchange = 3,
        Google = 4,
        Yahoo = 5,
        Aol = 6,
        Other = 7
    }
}

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// All is 0; the other two take the next values in order, so inserting a member shifts them.
    /// None selects like All; ADDED_ONLY also selects every row, and the loader keeps the items it
    /// already has for keys the database no longer holds.
    /// </summary>
    internal enum SelectDataKind 
    { 
        All=0, 
        ExcludeLocal,       //除了在this pc上的数据
        OnlyLocal,          //只要在this pc上的数据
        None,
        ADDED_ONLY
    }
}

using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    /// <summary>
    /// An address-book contact.
    /// </summary>
    public interface IContact
    {
        int Id { get; }

        string FullName { get; }

        string FamilyName { get; set; }

        string GivenName { get; set; }

        string MiddleName { get; set; }

        /// <summary>
        /// The contact's picture as image file data, or null.
        /// </summary>
        byte[] PictureData { get; }

        IContactNormalPropertyList PhoneNumbers { get; }

        IContactNormalPropertyList Emails { get; }

        IContactNormalPropertyList Websites { get; }

        IContactNormalPropertyList Sips { get; }

        IContactAddressPropertyList Addresses { get; }

        IContactDatePropertyList Dates { get; }

        IContactGroupPropertyList Groups { get; }

        IContactIMPropertyList IMAddresses { get; }

        IContactStringPropertyList NickNames { get; }

        IContactStringPropertyList Notes { get; }

        IContactOrganizationPropertyList Organizations { get; }
    }
}

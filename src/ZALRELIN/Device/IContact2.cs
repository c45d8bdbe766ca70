using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A contact with related names and social profiles; it saves as a data item of the device.
    /// </summary>
    public interface IContact2 : IContact, IDataItem
    {
        IContactNormalPropertyList RelatedNames { get; }

        IContactIMPropertyList SocialProfiles { get; }
    }
}

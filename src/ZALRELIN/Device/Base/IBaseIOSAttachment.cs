namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// An attachment of a text message of an iOS device; the SMS databases set its device path.
    /// </summary>
    public interface IBaseIOSAttachment : IObjectIdKeyDataItem
    {
        IBaseIOSSmsItem SmsItem { get; }

        string Path { set; }
    }
}

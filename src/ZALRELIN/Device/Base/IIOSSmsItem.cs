namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A text message with the guid, MIME type and payload it has in sms.db.
    /// </summary>
    public interface IIOSSmsItem
    {
        string UID { get; }

        string MimeType { get; }

        byte[] Payload { get; }
    }
}

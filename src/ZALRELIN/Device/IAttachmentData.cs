namespace ZALRELIN.Device
{
    /// <summary>
    /// Inline content of a message attachment that is not a file (a shared location, a contact
    /// card). Attachment records carry it in their data field.
    /// </summary>
    public interface IAttachmentData
    {
    }
}

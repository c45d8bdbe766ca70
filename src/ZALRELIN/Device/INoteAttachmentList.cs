namespace ZALRELIN.Device
{
    /// <summary>
    /// The attachments of one note.
    /// </summary>
    public interface INoteAttachmentList
    {
        int Count { get; }
        INoteAttachment Add(string fileName);
        INoteAttachment Find(int id);
    }
}

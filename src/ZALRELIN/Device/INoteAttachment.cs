namespace ZALRELIN.Device
{
    /// <summary>
    /// A file attached to a note.
    /// </summary>
    public interface INoteAttachment
    {
        int Id { get; }
        string FileName { get; }
        string MimeType { get; }
        long Size { get; }
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A note of the device's Notes app.
    /// </summary>
    public interface INoteItem
    {
        int Id { get; }
        string Title { get; set; }
        string Content { get; set; }
        string Author { get; set; }
        string Summary { get; set; }
        string Snippet { get; set; }
        DateTime AddedTime { get; set; }
        DateTime ModifiedTime { get; set; }
        INoteAttachmentList Attachments { get; }
    }
}

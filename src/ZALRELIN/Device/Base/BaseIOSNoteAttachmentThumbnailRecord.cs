namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A preview image of a note attachment; thumbname is its file name under "Previews" without
    /// the extension.
    /// </summary>
    public class BaseIOSNoteAttachmentThumbnailRecord : DataRecord
    {
        public int id;
        public int attachmentId;
        public string thumbname;
        public int width;
        public int height;
    }
}

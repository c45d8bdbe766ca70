namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One attachment of a note (NoteStore.sqlite, iOS 9 and later). Path is the file's path under the
    /// notes group container; folder is the media folder it sits in.
    /// </summary>
    public class BaseIOSNoteAttachmentRecord : DataRecord
    {
        public int id;
        public int noteId;
        public int parentId;
        public string uid;
        public string folder;
        public string Path;
        public string FileName;
        public string Extension;
        public string MimeType;
        public long Size;
    }
}

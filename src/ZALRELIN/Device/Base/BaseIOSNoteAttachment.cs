using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A note attachment held in a BaseIOSNoteAttachmentRecord. A new attachment is made from its
    /// file name; extension and MIME type follow from it.
    /// </summary>
    public abstract class BaseIOSNoteAttachment<T> : DataItem<T>
        where T : BaseIOSNoteAttachmentRecord, new()
    {
        protected BaseIOSNoteAttachment(string fileName)
            : base(new T())
        {
            Record.FileName = fileName;
            Record.Extension = System.IO.Path.GetExtension(fileName ?? string.Empty).TrimStart('.');
            Record.MimeType = MimeTypes.MimeTypeByExtension(Record.Extension);
        }

        protected BaseIOSNoteAttachment(T record)
            : base(record)
        {
        }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public int ParentId
        {
            get { return Record.parentId; }
            set { Record.parentId = value; }
        }

        /// <summary>
        /// Path of the file under the notes group container.
        /// </summary>
        public string Path
        {
            get { return Record.Path; }
            set { Record.Path = value; }
        }

        public string FileName
        {
            get { return Record.FileName; }
        }

        public string Extension
        {
            get { return Record.Extension; }
        }

        public string MimeType
        {
            get { return Record.MimeType; }
        }

        public long Size
        {
            get { return Record.Size; }
            set { Record.Size = value; }
        }
    }
}

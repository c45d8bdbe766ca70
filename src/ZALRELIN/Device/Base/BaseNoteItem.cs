using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A note held in a BaseNoteRecord.
    /// </summary>
    public abstract class BaseNoteItem<T> : DataItem<T>
        where T : BaseNoteRecord, new()
    {
        protected BaseNoteItem()
            : base(new T())
        {
        }

        protected BaseNoteItem(T record)
            : base(record)
        {
        }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public string Title
        {
            get { return Record.title; }
            set { Record.title = value; }
        }

        public string Content
        {
            get { return Record.content; }
            set { Record.content = value; }
        }

        public string Author
        {
            get { return Record.author; }
            set { Record.author = value; }
        }

        public string Summary
        {
            get { return Record.summary; }
            set { Record.summary = value; }
        }

        public string Snippet
        {
            get { return Record.snippet; }
            set { Record.snippet = value; }
        }

        public string MimeType
        {
            get { return Record.mimeType; }
            set { Record.mimeType = value; }
        }

        public DateTime AddedTime
        {
            get { return Record.addedTime; }
            set { Record.addedTime = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.modifiedTime; }
            set { Record.modifiedTime = value; }
        }
    }
}

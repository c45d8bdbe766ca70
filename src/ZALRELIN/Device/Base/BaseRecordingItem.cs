using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A voice memo item over its database record; the file name and extension come from the
    /// record's path.
    /// </summary>
    public abstract class BaseRecordingItem<TRecord> : DataItem<TRecord>, IRecordingMedia
        where TRecord : BaseIOSRecordingRecord, new()
    {
        protected BaseRecordingItem()
            : base(new TRecord())
        {
        }

        protected BaseRecordingItem(TRecord record)
            : base(record)
        {
        }

        public object Id
        {
            get { return Record.Id; }
        }

        public int FolderId
        {
            get { return Record.FolderId; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public string Path
        {
            get { return Record.Path; }
        }

        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
        }

        public double Duration
        {
            get { return Record.Duration; }
        }

        public virtual string FileName
        {
            get { return string.IsNullOrEmpty(Record.Path) ? null : System.IO.UnixPath.GetFileName(Record.Path); }
        }

        /// <summary>The extension of the file name, without its dot.</summary>
        public virtual string Extension
        {
            get
            {
                string name = FileName;
                return string.IsNullOrEmpty(name) ? null : System.IO.UnixPath.GetExtensionWithoutDot(name);
            }
        }
    }
}

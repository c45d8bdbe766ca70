using System;
using System.IO;

using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A file or directory entry of the device whose edits are tracked: renames, time changes,
    /// additions and deletions are kept as the entry's state until a save sends them to the
    /// device and accepts them. An accepted entry whose record differs from OriginalRecord reads
    /// as Modified.
    /// </summary>
    public abstract class BaseDeviceFileSystemInfo : DataItem<DeviceFileSystemInfoRecord>, IDeviceFileSystemInfo
    {
        /// <summary>
        /// The entry at the given full device path; its name and extension come from the path.
        /// </summary>
        protected BaseDeviceFileSystemInfo(string path)
        {
            Record.FullName = path;
            Record.Name = UnixPath.GetFileName(path);
            Record.Extension = UnixPath.GetExtensionWithoutDot(Record.Name);
        }

        public string FullName
        {
            get { return Record.FullName; }
        }

        /// <summary>
        /// Setting a new name renames the entry within its directory, so FullName follows; the
        /// path the device still knows stays in OriginalRecord until the change is accepted.
        /// </summary>
        public string Name
        {
            get { return Record.Name; }
            set
            {
                if (value == Record.Name)
                {
                    return;
                }
                Record.Name = value;
                Record.FullName = UnixPath.Combine(UnixPath.GetDirectoryName(Record.FullName), value);
            }
        }

        /// <summary>
        /// The extension without its dot.
        /// </summary>
        public string Extension
        {
            get { return Record.Extension; }
            set { Record.Extension = value; }
        }

        public FileSystemType FileType
        {
            get { return Record.FileType; }
            set { Record.FileType = value; }
        }

        public FileAttributes Attributes
        {
            get { return Record.Attributes; }
            set { Record.Attributes = value; }
        }

        /// <summary>
        /// Kept in step with the ReadOnly attribute.
        /// </summary>
        public bool IsReadOnly
        {
            get { return Record.IsReadOnly; }
            set
            {
                Record.IsReadOnly = value;
                if (value)
                {
                    Record.Attributes |= FileAttributes.ReadOnly;
                }
                else
                {
                    Record.Attributes &= ~FileAttributes.ReadOnly;
                }
            }
        }

        /// <summary>
        /// The size in bytes; 0 for a directory.
        /// </summary>
        public long Length
        {
            get { return Record.Length; }
            set { Record.Length = value; }
        }

        public DateTime CreationTime
        {
            get { return Record.CreationTime; }
            set { Record.CreationTime = value; }
        }

        public DateTime LastWriteTime
        {
            get { return Record.LastWriteTime; }
            set { Record.LastWriteTime = value; }
        }

        public DateTime LastAccessTime
        {
            get { return Record.LastAccessTime; }
            set { Record.LastAccessTime = value; }
        }

        /// <summary>
        /// The path a link entry points to; empty for an entry that is no link.
        /// </summary>
        public string LinkTarget
        {
            get { return Record.LinkTarget; }
            set { Record.LinkTarget = value; }
        }

        public FileLinkType LinkType
        {
            get { return Record.LinkType; }
            set { Record.LinkType = value; }
        }

        /// <summary>
        /// The MIME type of the entry's extension.
        /// </summary>
        public string MimeType
        {
            get { return MimeTypes.MimeTypeByExtension(Extension); }
        }

        /// <summary>
        /// An entry read from the device, or made from a path, is taken to exist; one added
        /// here exists once its save was accepted, and a deleted one no longer does.
        /// </summary>
        public bool Exists
        {
            get
            {
                DataItemState state = ItemState;
                return state != DataItemState.Added && state != DataItemState.Deleted;
            }
        }

        /// <summary>
        /// The name of the entry, without its directory.
        /// </summary>
        public string GetFileName()
        {
            return Name;
        }

        /// <summary>
        /// The entry itself as the source of its content (for a file), or null (for a directory).
        /// </summary>
        public IFileStreamSource Source
        {
            get { return this as IFileStreamSource; }
        }
    }
}

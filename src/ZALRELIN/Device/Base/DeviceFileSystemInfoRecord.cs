using System;
using System.IO;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The data of one device file-system entry, compared field by field to tell a changed entry.
    /// </summary>
    public class DeviceFileSystemInfoRecord : DataRecord
    {
        public string FullName;
        public string Name;
        public string Extension;
        public FileSystemType FileType;
        public FileAttributes Attributes;
        public bool IsReadOnly;
        public long Length;
        public DateTime CreationTime;
        public DateTime LastWriteTime;
        public DateTime LastAccessTime;
        public string LinkTarget;
        public FileLinkType LinkType;
    }
}

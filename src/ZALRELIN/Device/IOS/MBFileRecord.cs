namespace ZALRELIN.Device.IOS
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One parsed backup index entry; StartPosition and Recordlen locate its raw bytes within the
    /// index file.
    /// </summary>
    public struct MBFileRecord
    {
        public struct Property
        {
            public string Name;
            public string Value;
        }

        public long StartPosition;
        public int Recordlen;

        public string key;
        public string Domain;
        public string Path;

        /// <summary>
        /// If it's a link, it will be the target of the link
        /// </summary>
        public string LinkTarget;

        /// <summary>
        /// 20-byte SHA-1, can be null (0xFF) [old images]
        /// </summary>
        public string DataHash;
        public string alwaysNull;
        public string data;

        public ushort Mode;
        public MbdbFileType Fileytype;

        public int alwaysZero;

        public uint inode;
        public uint UserId;
        public uint GroupId;

        public DateTime TimeAccess;
        public DateTime TimeModify;
        public DateTime TimeCreated;

        public long FileLength;

        /// <summary>
        /// PropertyCount gives how many entries Properties is expected to hold.
        /// </summary>
        public byte flag;
        public byte PropertyCount;
        public long Size;
        public Property[] Properties;
        public List<byte> RecordBytes;

        /// <summary>
        /// The backup file id of the entry (its key).
        /// </summary>
        public string FileId
        {
            get { return key; }
        }

        public string Key
        {
            get { return key; }
        }

        public DateTime TimeModified
        {
            get { return TimeModify; }
        }

        /// <summary>
        /// The entry's kind as a file system type: a folder is a directory, anything else a file.
        /// </summary>
        public ZALRELIN.Device.FileSystemType Type
        {
            get { return Fileytype == MbdbFileType.Folder ? ZALRELIN.Device.FileSystemType.Directory : ZALRELIN.Device.FileSystemType.File; }
        }
    }
}

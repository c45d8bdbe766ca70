using System;
using System.Globalization;
using System.IO;

using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// An entry of the device's AFC file system, filled from the AFC details of its path (st_ifmt,
    /// st_size, st_birthtime, st_mtime, LinkTarget; times in nanoseconds since 1970). An entry
    /// whose path is missing has Exists false and keeps its path, so it can still be created.
    /// </summary>
    public abstract class AFCFileSystemInfo : IFileSystemInfo
    {
        protected AFCFileSystemInfo(AFCFileService service, string path, NSDictionary info)
        {
            this.service = service;
            this.fullName = path;
            Load(info);
        }

        /// <summary>
        /// A directory entry when the details say folder (or, without details, when a directory
        /// is expected), a file entry otherwise.
        /// </summary>
        internal static AFCFileSystemInfo Create(AFCFileService service, string path, NSDictionary info, FileSystemType expectFileType)
        {
            bool isDirectory = info != null
                ? info.TryGetValue("st_ifmt", string.Empty) == "S_IFDIR"
                : expectFileType == FileSystemType.Directory;
            if (isDirectory)
            {
                return new AFCDirectoryInfo(service, path, info);
            }
            return new AFCFileInfo(service, path, info);
        }

        internal static AFCFileType ToAFCFileType(string ifmt)
        {
            switch (ifmt)
            {
                case "S_IFDIR":
                    return AFCFileType.Directory;
                case "S_IFREG":
                    return AFCFileType.Normal;
                default:
                    return AFCFileType.Unknown;
            }
        }

        internal static FileSystemType ToFileSystemType(string ifmt)
        {
            switch (ifmt)
            {
                case "S_IFDIR":
                    return FileSystemType.Directory;
                case "S_IFREG":
                    return FileSystemType.File;
                case "S_IFLNK":
                    return FileSystemType.Link;
                default:
                    return FileSystemType.Unknown;
            }
        }

        private void Load(NSDictionary info)
        {
            exists = info != null;
            if (info == null)
            {
                type = AFCFileType.Unknown;
                fileType = FileSystemType.Unknown;
                length = 0;
                linkTarget = string.Empty;
                return;
            }
            string ifmt = info.TryGetValue("st_ifmt", string.Empty);
            type = ToAFCFileType(ifmt);
            fileType = ToFileSystemType(ifmt);
            long.TryParse(info.TryGetValue("st_size", string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out length);
            linkTarget = info.TryGetValue("LinkTarget", string.Empty);
            lastWriteTime = ReadTime(info, "st_mtime");
            creationTime = ReadTime(info, "st_birthtime");
            if (creationTime == DateTime.MinValue)
            {
                creationTime = lastWriteTime;
            }
            // AFC reports no access time; the modification time stands for it.
            lastAccessTime = lastWriteTime;
        }

        private static DateTime ReadTime(NSDictionary info, string key)
        {
            long nanoseconds;
            if (long.TryParse(info.TryGetValue(key, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out nanoseconds))
            {
                return DateTimeUtils.DateTimeFrom1970(nanoseconds / 1000000000.0);
            }
            return DateTime.MinValue;
        }

        public string Name
        {
            get { return UnixPath.GetFileName(fullName); }
        }

        public string FullName
        {
            get { return fullName; }
        }

        /// <summary>
        /// Normal, Directory, or Unknown for a link or a missing path.
        /// </summary>
        public AFCFileType Type
        {
            get { return type; }
        }

        public FileSystemType FileType
        {
            get { return fileType; }
        }

        public bool Exists
        {
            get { return exists; }
        }

        /// <summary>
        /// The target of a link; empty for other entries.
        /// </summary>
        public string LinkTarget
        {
            get { return linkTarget; }
        }

        /// <summary>
        /// AFC cannot change a creation time: the value set is kept by this entry only.
        /// </summary>
        public DateTime CreationTime
        {
            get { return creationTime; }
            set { creationTime = value; }
        }

        /// <summary>
        /// Setting it sets the modification time of the path on the device.
        /// </summary>
        public DateTime LastWriteTime
        {
            get { return lastWriteTime; }
            set
            {
                if (service.SetFileModifyTime(fullName, value))
                {
                    lastWriteTime = value;
                }
            }
        }

        /// <summary>
        /// AFC keeps no access time: the value set is kept by this entry only.
        /// </summary>
        public DateTime LastAccessTime
        {
            get { return lastAccessTime; }
            set { lastAccessTime = value; }
        }

        public IDirectoryInfo Parent
        {
            get
            {
                NSDictionary info;
                string parent = UnixPath.GetDirectoryName(fullName);
                service.GetFileInfoInternal(parent, out info);
                return new AFCDirectoryInfo(service, parent, info);
            }
        }

        public IFileSystemPathUtils PathUtils
        {
            get { return UnixPathUtilsBase.Instance; }
        }

        /// <summary>
        /// Reads the details of the path again from the device.
        /// </summary>
        public void Refresh()
        {
            NSDictionary info;
            service.GetFileInfoInternal(fullName, out info);
            Load(info);
        }

        protected AFCFileService Service
        {
            get { return service; }
        }

        protected long length;

        private readonly AFCFileService service;
        private readonly string fullName;
        private AFCFileType type;
        private FileSystemType fileType;
        private bool exists;
        private string linkTarget;
        private DateTime creationTime;
        private DateTime lastWriteTime;
        private DateTime lastAccessTime;
    }
}

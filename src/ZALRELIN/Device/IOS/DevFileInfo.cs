/*
 * Builds a read-only snapshot of one device file-system entry from the attribute dictionary
 * returned for a path. The constructor does all the work: it takes the name from the path and
 * parses size, link target, entry type and three nanosecond timestamps from string values. Later
 * reads only return the stored fields. An empty value leaves its field at the default, while a
 * non-numeric size throws.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using System.Globalization;
    using System.IO;
    using ZALRELIN.Device;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Serialization;

    /// <summary>
    /// 手机文件信息
    /// </summary>
    public class DevFileInfo : IDeviceFileInfo
    {
        string name;
        string path;
        string shortCutPath;
        long length;
        DateTime createTime;
        DateTime modifyTime;
        DateTime accessTime;
        FileSystemType fileType;

        /// <summary>
        /// The name is taken from the path string, not from the dictionary, so it follows whatever
        /// path the caller passed in.
        /// </summary>
        internal DevFileInfo(string path,NSDictionary dictInfo)
        {
            this.path = path;
            name = UnixPath.GetFileName(path);

                // An empty size string leaves length at 0. A present but non-numeric one makes
                // long.Parse throw FormatException instead of being skipped.
                string ret = dictInfo.TryGetValue("st_size", string.Empty);
                if (!string.IsNullOrEmpty(ret))
                {
                    length = long.Parse(ret, CultureInfo.InvariantCulture);
                }

            shortCutPath = dictInfo.TryGetValue("LinkTarget", string.Empty);

            // Maps the raw type string onto FileSystemType. S_IFMT is treated as a plain file, and
            // any other string leaves the field at the enum's default value.
            string fileType = dictInfo.TryGetValue("st_ifmt", string.Empty);
            if (!string.IsNullOrEmpty(fileType))
            {
                switch (fileType)
                {
                    case "S_IFDIR":
                        this.fileType = FileSystemType.Directory;
                        break;
                    case "S_IFREG":
                        this.fileType = FileSystemType.File;
                        break;
                    case "S_IFLNK":
                        this.fileType = FileSystemType.Link;
                        break;
                    case "S_IFMT":
                        this.fileType = FileSystemType.File;
                        break;
                }
            }


                // Each timestamp string is an integer count of nanoseconds since 1970, divided by
                // 1e9 to get seconds; for example, 1500000000000000000 becomes 1500000000.0
                // seconds. A value that fails to parse leaves the DateTime at its default.
                long birthtime = 0;
                if (long.TryParse(dictInfo.TryGetValue("st_birthtime", string.Empty), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out birthtime))
                {
                    double seconds_since_1970 = birthtime / 1000000000.0;
                    createTime = DateTimeUtils.DateTimeFrom1970(seconds_since_1970);
                }

                long mtime = 0;
                if (long.TryParse(dictInfo.TryGetValue("st_mtime", string.Empty), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out mtime))
                {
                    double seconds_since_1970 = mtime / 1000000000.0;
                    modifyTime = DateTimeUtils.DateTimeFrom1970(seconds_since_1970);
                }

                long atime = 0;
                if (long.TryParse(dictInfo.TryGetValue("st_atime", string.Empty), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out atime))
                {
                    double seconds_since_1970 = atime / 1000000000.0;
                    accessTime = DateTimeUtils.DateTimeFrom1970(seconds_since_1970);
                }
            // Without a link target the entry points to itself, so ShortCutPath returns the
            // entry's own path for ordinary files and directories.
            if (string.IsNullOrEmpty(shortCutPath))
            {
                shortCutPath = path;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Path
        {
            get
            {
                return path;
            }
        }

        public long Length
        {
            get
            {
                return length;
            }
        }

        /// <summary>
        /// Returns the same four flags for every entry; nothing from the dictionary feeds into it.
        /// </summary>
        public FileAttribute FileAttributes
        {
            get
            {
                return FileAttribute.Writable | FileAttribute.Readable | FileAttribute.Executable | FileAttribute.Hidden;
            }
        }

        public bool IsFolder
        {
            get
            {
                return fileType == FileSystemType.Directory;
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return createTime;
            }
        }

        public DateTime LastWriteTime
        {
            get
            {
                return modifyTime;
            }
        }

        public string ShortCutPath
        {
            get
            {
                return shortCutPath;
            }
        }

        /// <summary>
        /// Uses the same test as IsFolder: true for any directory, including an empty one, since no
        /// child listing is consulted.
        /// </summary>
        public bool HasChildFolder
        {
            get
            {
                return fileType == FileSystemType.Directory;
            }
        }

        public FileSystemType FileType { get { return fileType; } }

        /// <summary>
        /// The entry's type in the older file-system terms; a type that is neither a directory, a
        /// file nor a link is Unknown.
        /// </summary>
        public FileType Type
        {
            get
            {
                switch (fileType)
                {
                    case FileSystemType.Directory:
                        return IOS.FileType.Folder;
                    case FileSystemType.File:
                        return IOS.FileType.File;
                    case FileSystemType.Link:
                        return IOS.FileType.Link;
                    default:
                        return IOS.FileType.Unknown;
                }
            }
        }

        /// <summary>
        /// The size in bytes, the same as Length.
        /// </summary>
        public long Size
        {
            get { return length; }
        }
    }
}

/*
 * Adapts an AFCFileInfo entry to IDeviceFileInfo by forwarding each property to the wrapped
 * object. Nothing is copied here, so every value comes from that object at read time. Attributes
 * are fixed flags, and the folder checks use the wrapped entry's type.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using System.IO;
    using System.Security.Authentication;
    using ZALRELIN.Device;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Serialization;

    /// <summary>
    /// iPad文件信息
    /// </summary>
    internal class DeviceFileInfo : IDeviceFileInfo
    {
        AFCFileInfo devFileInfo;

        bool hasChildFolder = false;

        internal DeviceFileInfo(AFCFileInfo devFileInfo, bool hasChildFolder)
        {
            this.devFileInfo = devFileInfo;
            this.hasChildFolder = hasChildFolder;
        }

        public string Name
        {
            get
            {
                return devFileInfo.Name;
            }
        }

        public string Path
        {
            get
            {
                return devFileInfo.FullName;
            }
        }

        public long Length
        {
            get
            {
                return devFileInfo.Length;
            }
        }

        public FileAttribute FileAttributes
        {
            get
            {
                // Gives the same four flags for every entry, independent of the wrapped entry.
                return FileAttribute.Writable | FileAttribute.Readable | FileAttribute.Executable | FileAttribute.Hidden;
            }
        }
        /// <summary>
        /// IsFolder tests the AFC-level Type against AFCFileType.Directory, whereas HasChildFolder
        /// and FileType use the separate FileSystemType view of the same entry.
        /// </summary>
        public bool IsFolder
        {
            get
            {
                return devFileInfo.Type == AFCFileType.Directory;
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return devFileInfo.CreationTime;
            }
        }

        public DateTime LastWriteTime
        {
            get
            {
                return devFileInfo.LastWriteTime;
            }
        }

        public string ShortCutPath
        {
            get
            {
                return devFileInfo.LinkTarget;
            }
        }

        /// <summary>
        /// True for any directory, whether or not it has subfolders, since only the entry's own
        /// type is checked.
        /// </summary>
        public bool HasChildFolder
        {
            get
            {
                return devFileInfo.FileType == FileSystemType.Directory;
            }
        }

        public FileSystemType FileType { get { return devFileInfo.FileType; } }

    }
}

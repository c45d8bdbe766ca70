using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// What a file manager reports about one file or directory on the device.
    /// </summary>
    public interface IDeviceFileInfo
    {
        /// <summary>
        /// The name, without its directory.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The full path on the device.
        /// </summary>
        string Path { get; }

        long Length { get; }

        FileAttribute FileAttributes { get; }

        FileSystemType FileType { get; }

        bool IsFolder { get; }

        DateTime CreationTime { get; }

        DateTime LastWriteTime { get; }
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The three times of a file or directory; they can be written back, for example to keep a
    /// copied file's times.
    /// </summary>
    public interface IFileSystemInfoTime
    {
        DateTime CreationTime { get; set; }

        DateTime LastWriteTime { get; set; }

        DateTime LastAccessTime { get; set; }
    }
}

using System;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The content of a file, read as a stream (for hashing and copying into a backup).
    /// </summary>
    public interface IFileStreamSource
    {
        long Length { get; }

        DateTime LastWriteTime { get; }

        Stream OpenRead(FileOptions options);
    }
}

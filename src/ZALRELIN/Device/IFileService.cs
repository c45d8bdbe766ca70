using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A file system on the device (for an app, its container), addressed by device paths with
    /// '/'.
    /// </summary>
    public interface IFileService
    {
        bool FileExists(string path);

        bool DirectoryExists(string path);

        /// <summary>
        /// The names of the files in the directory.
        /// </summary>
        ICollection<string> GetFiles(string path);

        /// <summary>
        /// The names of the subdirectories of the directory.
        /// </summary>
        ICollection<string> GetDirectories(string path);

        Stream Open(string path, FileStreamAccess fileAccess, FileOptions options);

        bool CreateDirectory(string path);

        bool DeleteFile(string path);
    }
}

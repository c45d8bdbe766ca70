using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The source of a file's content, for example of an upload.
    /// </summary>
    public interface IFileProvider : IFileSystemInfoExists, IFileSystemInfoLength
    {
        /// <summary>
        /// The name of the file, without its directory.
        /// </summary>
        string GetFileName();

        Stream OpenRead(FileOptions options);
    }
}

using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The destination of a file's content, for example of a download.
    /// </summary>
    public interface IFileConsumer
    {
        /// <summary>
        /// Creates (or replaces) the file and gives a stream to write its content.
        /// </summary>
        Stream Create(FileOptions options);
    }
}

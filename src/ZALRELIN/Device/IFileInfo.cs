namespace ZALRELIN.Device
{
    /// <summary>
    /// A file, which can also serve as the source of its content.
    /// </summary>
    public interface IFileInfo : IFileSystemInfo, IFileProvider
    {
        IDirectoryInfo Directory { get; }

        bool IsReadOnly { get; }

        string MimeType { get; }

        /// <summary>
        /// The file's content as a stream source, for hashing.
        /// </summary>
        IFileStreamSource Source { get; }
    }
}

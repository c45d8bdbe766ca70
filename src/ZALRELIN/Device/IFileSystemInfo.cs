namespace ZALRELIN.Device
{
    /// <summary>
    /// A file or directory on the device or on the local disk, named by its full path.
    /// </summary>
    public interface IFileSystemInfo : IFileSystemInfoExists, IFileSystemInfoTime
    {
        string FullName { get; }

        FileSystemType FileType { get; }

        /// <summary>
        /// The directory that holds this item.
        /// </summary>
        IDirectoryInfo Parent { get; }

        /// <summary>
        /// The path rules of the file system the item lives on.
        /// </summary>
        IFileSystemPathUtils PathUtils { get; }

        /// <summary>
        /// Reads the item's attributes again from its file system.
        /// </summary>
        void Refresh();
    }
}

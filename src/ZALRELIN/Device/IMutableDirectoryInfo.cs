namespace ZALRELIN.Device
{
    /// <summary>
    /// A directory that can be created and filled, such as the local folder a backup is built
    /// in.
    /// </summary>
    public interface IMutableDirectoryInfo : IDirectoryInfo, IMutableFileSystemInfo
    {
        /// <summary>
        /// The file at a path relative to this directory; it need not exist yet.
        /// </summary>
        IMutableFileInfo GetFile(string fileName);

        /// <summary>
        /// Creates the directory with any missing parents.
        /// </summary>
        void Create();
    }
}

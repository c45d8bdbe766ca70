namespace ZALRELIN.Device
{
    /// <summary>
    /// A directory.
    /// </summary>
    public interface IDirectoryInfo : IFileSystemInfo
    {
        /// <summary>
        /// Removes the directory; with recursive, also everything under it.
        /// </summary>
        void Delete(bool recursive);
    }
}

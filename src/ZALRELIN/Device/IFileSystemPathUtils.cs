namespace ZALRELIN.Device
{
    /// <summary>
    /// The path rules of a file system.
    /// </summary>
    public interface IFileSystemPathUtils : IPathService
    {
        /// <summary>
        /// True when both paths name the same item under this file system's rules.
        /// </summary>
        bool PathEqual(string path1, string path2);
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// A file or directory that can be created, written and deleted.
    /// </summary>
    public interface IMutableFileSystemInfo : IFileSystemInfo
    {
        new IMutableDirectoryInfo Parent { get; }
    }
}

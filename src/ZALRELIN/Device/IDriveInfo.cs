namespace ZALRELIN.Device
{
    /// <summary>
    /// A drive of a file system.
    /// </summary>
    public interface IDriveInfo
    {
        IDirectoryInfo RootDirectory { get; }

        string Name { get; }

        long TotalSize { get; }

        long AvailableFreeSpace { get; }
    }
}

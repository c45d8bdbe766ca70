namespace ZALRELIN.Device
{
    /// <summary>
    /// A drive of a file system.
    /// </summary>
    public interface IDriveInfo
    {
        IDirectoryInfo RootDirectory { get; }
    }
}

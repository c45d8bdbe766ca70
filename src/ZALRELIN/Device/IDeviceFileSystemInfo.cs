namespace ZALRELIN.Device
{
    /// <summary>
    /// A file or directory entry of the device's file system.
    /// </summary>
    public interface IDeviceFileSystemInfo : IFileSystemInfoExists, IFileSystemInfoTime
    {
    }
}

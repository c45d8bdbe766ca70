namespace ZALRELIN.Device
{
    /// <summary>
    /// A directory on the device.
    /// </summary>
    public interface IDeviceDirectoryInfo : IDeviceFileSystemInfo, IMutableDirectoryInfo, IDirectoryProvider
    {
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// A file on the device.
    /// </summary>
    public interface IDeviceFileInfo2 : IDeviceFileSystemInfo, IMutableFileInfo
    {
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// A drive of the device, such as its data partition.
    /// </summary>
    public interface IDeviceDriveInfo : IDriveInfo
    {
        new IDeviceDirectoryInfo RootDirectory { get; }
    }
}

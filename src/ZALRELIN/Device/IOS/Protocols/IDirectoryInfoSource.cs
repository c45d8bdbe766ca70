namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The folder that holds a device's backup (named by file id, as the device writes it), read
    /// as the source of the backed-up files.
    /// </summary>
    public interface IDirectoryInfoSource : IMutableDirectoryInfo
    {
    }
}

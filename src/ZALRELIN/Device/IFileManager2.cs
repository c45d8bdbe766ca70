namespace ZALRELIN.Device
{
    /// <summary>
    /// A file manager that also shows the device's drives and directory contents as lists whose
    /// changes are saved in a transaction.
    /// </summary>
    public interface IFileManager2 : IFileManager
    {
        IFileSystemPathUtils PathUtils { get; }

        IDeviceDriveList Drives { get; }

        IDeviceFileInfoList GetContents(string path, string searchPattern);
    }
}

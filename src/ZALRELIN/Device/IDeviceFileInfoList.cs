using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The entries of a device directory, read from the device by Load.
    /// </summary>
    public interface IDeviceFileInfoList : IEnumerable<IFileSystemInfo>, IMobileReadSync
    {
    }
}

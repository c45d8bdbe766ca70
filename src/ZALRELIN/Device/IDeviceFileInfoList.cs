using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The entries of a device directory.
    /// </summary>
    public interface IDeviceFileInfoList : IEnumerable<IFileSystemInfo>
    {
    }
}

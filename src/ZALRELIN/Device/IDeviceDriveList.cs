using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The mounted drives of the device.
    /// </summary>
    public interface IDeviceDriveList : IList<IDeviceDriveInfo>, IMobileReadSync
    {
    }
}

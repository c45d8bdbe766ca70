using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Kik account signed in on the device.
    /// </summary>
    public interface IKikAccount
    {
    }
}

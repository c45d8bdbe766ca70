using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Options of a connect or wait request; MutexLock makes the request wait for, and hold, the
    /// device's connection lock.
    /// </summary>
    [Flags]
    public enum ConnectionOptions
    {
        None = 0,
        MutexLock = 0x1,
    }
}

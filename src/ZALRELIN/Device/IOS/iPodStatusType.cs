using System;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The state of a device's media library as a whole.
    /// </summary>
    [Flags]
    internal enum iPodStatusType
    {
        None = 0,
        /// <summary>The library can be used.</summary>
        Available = 0x1,
        /// <summary>The device takes music synced to it.</summary>
        MusicSyncEnabled = 0x2
    }
}

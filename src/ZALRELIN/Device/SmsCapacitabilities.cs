using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// What a message manager can do with the messages of the device.
    /// </summary>
    [Flags]
    public enum SmsCapacitabilities
    {
        None = 0,
        Read = 0x1,
        Backup = 0x2,
    }
}

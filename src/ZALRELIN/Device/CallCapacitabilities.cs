using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// What a call or recording manager supports: nothing for placing calls, or saving its changes
    /// in one transaction per item.
    /// </summary>
    [Flags]
    public enum CallCapacitabilities
    {
        DoNotSupportCalling = 0,
        SplitTransaction = 0x1,
    }
}

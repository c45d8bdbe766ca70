using System;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// What installation_proxy tells of an installed app: a system app, one kept on external
    /// storage (cannot be moved), one that stays resident, one with executable code.
    /// </summary>
    [Flags]
    public enum AppAttributes
    {
        None = 0,
        SystemFlag = 0x01,
        ExtStorage = 0x02,
        Persistent = 0x04,
        HasCode = 0x08,
    }
}

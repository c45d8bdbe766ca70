using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Week days an alarm repeats on, one bit a day from Monday, as the device's clock stores its
    /// "daySetting" mask. None means the alarm rings once.
    /// </summary>
    [Flags]
    public enum AlarmRepeats
    {
        None = 0,
        Monday = 0x01,
        Tuesday = 0x02,
        Wednesday = 0x04,
        Thursday = 0x08,
        Friday = 0x10,
        Saturday = 0x20,
        Sunday = 0x40,
        Weekdays = Monday | Tuesday | Wednesday | Thursday | Friday,
        Weekend = Saturday | Sunday,
        Everyday = Weekdays | Weekend,
    }
}

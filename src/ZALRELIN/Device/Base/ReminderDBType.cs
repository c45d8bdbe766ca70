namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Which reminders store a database file is (iOS 13 and later keep one per account): the
    /// iCloud one or the one on the device.
    /// </summary>
    public enum ReminderDBType
    {
        Unknown = 0,
        Cloud,
        Local,
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Where a load reads its data from, as flags (test them with MobileResLoadWayHelper). Names
    /// that mean the same source share one value; the zero value means "not specified".
    /// </summary>
    [Flags]
    public enum MobileResLoadWay
    {
        Unknown = 0,
        UnKown = Unknown,
        Unspecified = Unknown,
        None = Unknown,
        Nothing = Unknown,
        Default = Unknown,

        /// <summary>
        /// A normal load from the device.
        /// </summary>
        Load = 0x1,
        Normal = Load,
        FromMobile = Load,
        Operate = Load,

        /// <summary>
        /// From a backup of the device.
        /// </summary>
        Backup = 0x2,
        IosBackupDb = Backup,
        BackupSetting = Backup,

        /// <summary>
        /// Also reads deleted records back from the database.
        /// </summary>
        Recovery = 0x4,
        LW_RECOVERY = Recovery,
        Deleted = Recovery,
        DeletedModePC = Recovery,
        Repair = Recovery,
        ReadPast = Recovery,

        /// <summary>
        /// From the database file.
        /// </summary>
        Database = 0x8,
        DBFile = Database,

        Library = 0x10,
        DeviceCache = 0x20,
        QuickSave = 0x40,
        QuickRestore = 0x80,
        SyncCopy = 0x100,
        Sync = 0x200,
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The sources a manager can load its data from, as flags (the LoadWays of a manager).
    /// </summary>
    [Flags]
    public enum MobileResLoadWays : long
    {
        None = 0,
        Ask = 0x1L,
        Backup = 0x2L,
        BackupFiles = 0x4L,
        CellularData = 0x8L,
        CompanionFile = 0x10L,
        Database = 0x20L,
        DataBase = Database,
        DeletedModePC = 0x40L,
        Device = 0x80L,
        Dynamic = 0x100L,
        File = 0x200L,
        FileRelay = 0x400L,
        FileTransfer = 0x800L,
        FormFile = 0x1000L,
        FromBackupFile = 0x2000L,
        FromImageFile = 0x4000L,
        FromMobile = 0x8000L,
        Inclusion = 0x10000L,
        IosBackupDb = 0x20000L,
        Library = 0x40000L,
        LibraryOffline = 0x80000L,
        Load = 0x100000L,
        Normal = 0x200000L,
        Offline = 0x400000L,
        Operate = 0x800000L,
        Player = 0x1000000L,
        QuickRestore = 0x2000000L,
        QuickSave = 0x4000000L,
        Recovery = 0x8000000L,
        Separately = 0x10000000L,
        SyncCopy = 0x20000000L,
        Synchronous = 0x40000000L,
        Total = 0x80000000L,
        WeChat = 0x100000000L,
    }
}

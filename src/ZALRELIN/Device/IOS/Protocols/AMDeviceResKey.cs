using System;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The device resources (databases, domains, services) a job locks while it reads or writes
    /// them through AMDevice.BeginLockRes/EndLockRes. One bit each, so a job can lock several at
    /// once; the locks are taken in value order.
    /// </summary>
    [Flags]
    public enum AMDeviceResKey : long
    {
        ALARM = 1L << 0,
        AMDeviceCommunication = 1L << 1,
        BackupDomain_SyncedDataFile = 1L << 2,
        BlockList = 1L << 3,
        ClearCalllog = 1L << 4,
        DLoc = 1L << 5,
        DataMigrator = 1L << 6,
        FileRelay = 1L << 7,
        HomeDomainLibraryCallHistory = 1L << 8,
        IOS_CALENDAR = 1L << 9,
        Kik = 1L << 10,
        Library = 1L << 11,
        Line = 1L << 12,
        LineDB = 1L << 13,
        Media = 1L << 14,
        MediaLibrary = 1L << 15,
        MediaSync = 1L << 16,
        MediaVoiceMemos = 1L << 17,
        MobileBackupAgent = 1L << 18,
        MobileOperate = 1L << 19,
        MobileRecodings = 1L << 20,
        MobileSMS = 1L << 21,
        MobileWallpaper = 1L << 22,
        Notes = 1L << 23,
        Photo = 1L << 24,
        PhotoDB = 1L << 25,
        RingtonePrefsDB = 1L << 26,
        Ringtones = 1L << 27,
        RmindersAll = 1L << 28,
        Sms = 1L << 29,
        USER_RES = 1L << 30,
        Viber = 1L << 31,
        VirtualDevice_DE = 1L << 32,
        Voicemail = 1L << 33,
        VoicemailSound = 1L << 34,
        WFAppDomain = 1L << 35,
        WallpaperRes = 1L << 36,
        Watch = 1L << 37,
        WeChat = 1L << 38,
        ZALRELINDeviceResLock = 1L << 39,
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The kinds of data and functions a connected device offers.
    /// </summary>
    [Flags]
    public enum DeviceCapacitabilities
    {
        Contact = 1 << 0,
        Call = 1 << 1,
        Photo = 1 << 2,
        Media = 1 << 3,
        Music = 1 << 4,
        Video = 1 << 5,
        AlarmClock = 1 << 6,
        Reminder = 1 << 7,
        Dictaphone = 1 << 8,
        DeviceSetting = 1 << 9,
        SilkyNote = 1 << 10,
        BlackList = 1 << 11,
        BrowserBookmark = 1 << 12,
        DeviceWallPaperEx = 1 << 13,
        Backup = 1 << 14,
        AppSync = 1 << 15,
        Ringtone = 1 << 16,
        DocAppData = 1 << 17,
        AppList = 1 << 18,
        AppDocument = 1 << 19,
        ScreenCapture = 1 << 20,
        InBlackList = 1 << 21,
        EmergenceBackup = 1 << 22,
        WhatsappMsg = 1 << 23,
        WechatMsg = 1 << 24,
        LineMsg = 1 << 25,
        KikMsg = 1 << 26,
        ViberMsg = 1 << 27
    }
}

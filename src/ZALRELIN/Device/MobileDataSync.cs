namespace ZALRELIN.Device
{
    /// <summary>
    /// Names of the device's data sync modules, as they appear in the lockdown domain
    /// "com.apple.mobile.data_sync" ("&lt;module&gt;/Sources").
    /// </summary>
    public static class MobileDataSync
    {
        public const string Bookmarks = "Bookmarks";
        public const string Calendars = "Calendars";
        public const string Contacts = "Contacts";
        public const string Notes = "Notes";
    }
}

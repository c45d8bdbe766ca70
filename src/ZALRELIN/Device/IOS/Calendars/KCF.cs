namespace ZALRELIN.Device.IOS.Calendars
{
    /// <summary>
    /// Device paths for the calendar store. The -shm and -wal names are SQLite's shared-memory and
    /// write-ahead log files.
    /// </summary>
    class KCF
    {
        public const string I = "Extras.db";
        public const string Z = "/var/mobile/";
        public const string AB = "/var/mobile/Library/";
        public const string BB = "/var/mobile/Library/Calendar/";
        public const string CB = "/../";
        public const string DB = "/../Library/Calendar/Calendar.sqlitedb";
        public const string EB = "/../Library/Calendar/Calendar.sqlitedb-shm";
        public const string FB = "/../Library/Calendar/Calendar.sqlitedb-wal";
    }
}

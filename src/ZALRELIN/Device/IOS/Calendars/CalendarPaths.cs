namespace ZALRELIN.Device.IOS.Calendars
{
    /// <summary>
    /// Device paths for the calendar store. The -shm and -wal names are SQLite's shared-memory and
    /// write-ahead log files.
    /// </summary>
    class CalendarPaths
    {
        public const string EXTRASDB = "Extras.db";
        public const string VARMOBILEPATH = "/var/mobile/";
        public const string VARMOBILELIBRARYPATH = "/var/mobile/Library/";
        public const string VARROOTPATH = "/var/mobile/Library/Calendar/";
        public const string UPLOADMEDIAMOBILEROOT = "/../";
        public const string UPLOADCALENDARDBPATH = "/../Library/Calendar/Calendar.sqlitedb";
        public const string UPLOADCALENDARDBSHMPATH = "/../Library/Calendar/Calendar.sqlitedb-shm";
        public const string UPLOADCALENDARDBWALPATH = "/../Library/Calendar/Calendar.sqlitedb-wal";
    }
}

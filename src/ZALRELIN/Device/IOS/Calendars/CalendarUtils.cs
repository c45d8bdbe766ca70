/*
 * Holds only path constants for the phone's calendar store: the /var/mobile folders, and the
 * upload paths of Calendar.sqlitedb, which start with the same "/../" as UPLOADMEDIAMOBILEROOT.
 */
using System.Data.SQLite;

using ZALRELIN.Device.Base;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Calendars
{
    class CalendarUtils
    {
        public const string EXTRASDB = "Extras.db";
        public const string VARMOBILEPATH = "/var/mobile/";//在/var/mobile目录终端物理机创建文件夹
        public const string VARMOBILELIBRARYPATH = "/var/mobile/Library/";//数据库父目录
        public const string VARROOTPATH = "/var/mobile/Library/Calendar/";

        // 媒体文件夹上传根目录
        public const string UPLOADMEDIAMOBILEROOT = "/../";

        // calendar相关的上传路径
        public const string UPLOADCALENDARDBPATH = "/../Library/Calendar/Calendar.sqlitedb";
        /// <summary>
        /// The -shm and -wal files are SQLite's shared-memory index and write-ahead log, kept
        /// beside the database file.
        /// </summary>
        public const string UPLOADCALENDARDBSHMPATH = "/../Library/Calendar/Calendar.sqlitedb-shm";
        public const string UPLOADCALENDARDBWALPATH = "/../Library/Calendar/Calendar.sqlitedb-wal";
    }
}

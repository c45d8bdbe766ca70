/*
 * Configures the base BackupHandler with a fixed table of calendar database files, the Calendar
 * and Reminders directories to include, and CompleteWhith.NeedFiles as the completion mode.
 */
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    class CalendarBackupHandler : BackupHandler
    {
        /// <summary>
        /// Each entry maps a key to itself, and the first key equals the CALENDARDB constant that
        /// CalendarDBTask uses to locate the local copy.
        /// </summary>
        private static Dictionary<string, string> dbfiles = new Dictionary<string, string>() {
            { "2041457d5fe04d39d0ab481178355df6781e6858", "2041457d5fe04d39d0ab481178355df6781e6858" },
            { "22b5fb3c3890cfc5cee685c923922e8ebe8ee9fd", "22b5fb3c3890cfc5cee685c923922e8ebe8ee9fd" }
        };
        private static Dictionary<string, string> dbincludedirs = new Dictionary<string, string>() {
            { "/var/mobile/Library/Calendar/", "" },
            { "/var/mobile/Library/Reminders/", "" }
        };
        private AMDevice device;

        public CalendarBackupHandler(AMDevice device)
            : base(dbfiles, dbincludedirs, CompleteWhith.NeedFiles)
        {
            this.device = device;
        }
    }
}

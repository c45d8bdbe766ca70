/*
 * Writes backup database records for the Calendar store in HomeDomain. It records the directory
 * chain down to Library/Calendar, then Calendar.sqlitedb and its -shm and -wal companions from the
 * local source. OnWork always reports success.
 */
using ZALRELIN.Common;
using System.IO;

namespace ZALRELIN.Device.IOS.Protocols {
    class RemindersMbdbBuildTask : MbdbBuildTask {
        public RemindersMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, SyncCompletedHandler completed, object userState)
            : base(device, localsource, storage, completed, userState) {
        }

        protected override bool OnWork(object workUserState) {
            UpdateDbRecord();
            return true;
        }

        private void UpdateDbRecord() {
            const string RemindersDomain = "HomeDomain";
            AddDirRecord(RemindersDomain, string.Empty, null);
            AddDirRecord(RemindersDomain, "Library", null);
            // Only this directory gets an explicit protection class and mode; the two parent
            // directories are added without them.
            AddDirRecord(RemindersDomain, "Library/Calendar", null, MbdbProtectionClass.CompleteUntilFirstUserAuthentication, (ushort)16832);

            // The main database file is recorded as found, without an existence check.
            IMutableFileInfo fi = localsource.GetFile(device.BaseDevice.GetBackupFilePath(RemindersDomain, "Library/Calendar/Calendar.sqlitedb"));
            AddFileRecord(RemindersDomain, "Library/Calendar/Calendar.sqlitedb", fi, MbdbProtectionClass.UntilFirstAuthenticate, true, 33188);

            fi = localsource.GetFile(device.BaseDevice.GetBackupFilePath(RemindersDomain, "Library/Calendar/Calendar.sqlitedb") + "-shm");
            // A missing companion file is created empty and refreshed, so its record describes an
            // existing zero-length file; the -wal file below is handled the same way.
            if (!fi.Exists) {
                using (IFileConsumerHelper.Create(fi)) {
                }
                fi.Refresh();
            }
            AddFileRecord(RemindersDomain, "Library/Calendar/Calendar.sqlitedb-shm", fi, MbdbProtectionClass.UntilFirstAuthenticate, true, 33188);

            fi = localsource.GetFile(device.BaseDevice.GetBackupFilePath(RemindersDomain, "Library/Calendar/Calendar.sqlitedb") + "-wal");
            if (!fi.Exists) {
                using (IFileConsumerHelper.Create(fi)) {
                }
                fi.Refresh();
            }
            AddFileRecord(RemindersDomain, "Library/Calendar/Calendar.sqlitedb-wal", fi, MbdbProtectionClass.UntilFirstAuthenticate, true, 33188);
        }
    }
}

/*
 * Adds the manifest records that place Safari's bookmarks database into a built backup: the
 * HomeDomain root, Library and Library/Safari directories, then Bookmarks.db from the local
 * source. On devices with major version 5 or later its SQLite -shm and -wal companions are
 * recorded too, after being prepared on disk when missing.
 */
using ZALRELIN.Device.IOS;
using ZALRELIN.Device;
using System.IO;
namespace ZALRELIN.Device.IOS.Protocols
{
    internal class BookmarksMbdbBuildTask : MbdbBuildTask
    {
        public BookmarksMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, SyncCompletedHandler completed, object userState)
            : base(device, localsource, storage, completed, userState)
        {
        }

        protected override bool OnWork(object workUserState)
        {
            UpdateDbRecord();
            return true;
        }

        private void UpdateDbRecord()
        {
            var homeDomain = "HomeDomain";

            // Parent directories are recorded before the file, from the domain root down; only
            // Library/Safari gets an explicit protection class and mode.
            base.AddDirRecord(homeDomain, string.Empty);
            base.AddDirRecord(homeDomain, "Library");
            base.AddDirRecord(homeDomain, "Library/Safari", Protection: MbdbProtectionClass.Protected, Mode: 0x41C0);

            //Bookmarks.db
            var fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(homeDomain, "Library/Safari/Bookmarks.db"));
            AddFileRecord(homeDomain, "Library/Safari/Bookmarks.db", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);

            if (device.BaseDevice.Info.ProductVersion.Major >= 5)
            {
                // Companion paths are the database's local backup path with the suffix appended; a
                // missing companion gets a helper consumer opened and disposed on it and is
                // refreshed, so AddFileRecord sees its current state.
                fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(homeDomain, "Library/Safari/Bookmarks.db") + "-shm");
                if (!fInfo.Exists)
                {
                    using (IFileConsumerHelper.Create(fInfo)) ;
                    fInfo.Refresh();
                }
                AddFileRecord(homeDomain, "Library/Safari/Bookmarks.db-shm", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);

                fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(homeDomain, "Library/Safari/Bookmarks.db") + "-wal");
                if (!fInfo.Exists)
                {
                    using (IFileConsumerHelper.Create(fInfo)) ;
                    fInfo.Refresh();
                }
                AddFileRecord(homeDomain, "Library/Safari/Bookmarks.db-wal", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);
            }
        }
    }
}

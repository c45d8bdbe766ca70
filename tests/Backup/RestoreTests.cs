using System;
using System.Data.SQLite;
using System.IO;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Writing to the device by a restore, as the save tasks do it: a build task adds its records
    /// and files to the restore folder, the restore manager's task restores it, the device
    /// reboots.
    /// </summary>
    public class RestoreTests
    {
        private static void Run(AsyncTask task)
        {
            task.Start();
            task.WaitDone(60000);
            Assert.True(task.IsCompleted, "the task did not end");
        }

        [Fact]
        public void EditedBookmarksAreRestoredToTheDeviceWhichRebootsAndComesBack()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                string udid = device.BaseDevice.UDID;
                Run(new GetUserDatabasesTask(device, AMDeviceResKey.VirtualDevice_DE,
                    Path.Combine(Path.GetTempPath(), "pull-" + Guid.NewGuid().ToString("N")), null, null));
                MutableDirectoryInfo backup = new MutableDirectoryInfo(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, udid));
                MutableDirectoryInfo restore = new MutableDirectoryInfo(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, udid));
                string pulled = Path.Combine(backup.FullName, device.BaseDevice.GetBackupFilePath("HomeDomain", "Library/Safari/Bookmarks.db"));
                using (SQLiteConnection db = new SQLiteConnection("Data Source=" + pulled))
                {
                    db.Open();
                    new SQLiteCommand("insert into bookmarks (parent, type, title, url, order_index) values (1, 0, 'Restored', 'https://restored.example/', 9)", db).ExecuteNonQuery();
                }

                BookmarksMbdbBuildTask build = new BookmarksMbdbBuildTask(device, backup, restore, null, null);
                Run(build);
                Assert.True(build.IsSuccess);
                Assert.False(device.IsRestoreMode);
                AsyncTask restoreTask = (AsyncTask)device.RestoreManager.GetRestoreTask(restore, backup);
                Run(restoreTask);

                Assert.True(restoreTask.IsSuccess, restoreTask.ErrorCode + " " + restoreTask.ErrorText);
                Assert.Empty(device.RestoreManager.ManifestFiles);
                using (SQLiteConnection db = new SQLiteConnection("Data Source=" + Path.Combine(standIn.Root, "var/mobile/Library/Safari/Bookmarks.db")))
                {
                    db.Open();
                    Assert.Equal(1L, new SQLiteCommand("select count(*) from bookmarks where title = 'Restored'", db).ExecuteScalar());
                }

                bool connected = false;
                AsyncTask wait = AsyncTask.NewTask("restore", t =>
                {
                    device.RestoreManager.WaitReboot(t, true);
                    connected = device.BaseDevice.IsArrived;
                    return true;
                }, null, null);
                Run(wait);
                Assert.True(connected);
            }
        }

        [Fact]
        public void ARestoreLeavesThePurplebuddyPlistItsBuildTaskWrote()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                Assert.True(((BlockedListManager)((IOSDevice)standIn.Device).BlockedListManager).ClearAll(null, null).WaitDone());
                NSDictionary buddy = NSDictionary.FromFile(Path.Combine(standIn.Root, "var/mobile/Library/Preferences/com.apple.purplebuddy.plist"));
                Assert.True((bool)buddy["SetupDone"]);
            }
        }
    }
}

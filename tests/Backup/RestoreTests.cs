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

        [Fact]
        public void AnEditedWeChatDatabaseSavedWithItsDomainIsRestoredToTheDevice()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                string account = "var/mobile/Containers/Data/Application/1A2B3C4D-0002-4A5B-8C6D-7E8F9A0B1C02/Documents/34e7c027cd55b3bfe587c416c46ec615";
                WeChatAppDocDomainList domains = new WeChatAppDocDomainList((WeChatManager)((IOSDevice)standIn.Device).WeChatManager);
                WeChatAppDocDomain domain = (WeChatAppDocDomain)domains.AddFile("AppDomain-com.tencent.xin");
                string local = ((AppDocumentDomainFile)domain.Documents.AddFile("AppDomain-com.tencent.xin/Documents/34e7c027cd55b3bfe587c416c46ec615/DB/MM.sqlite")).LocalPath;
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                File.Copy(Path.Combine(standIn.Root, account, "DB/MM.sqlite"), local, true);
                using (SQLiteConnection db = new SQLiteConnection("Data Source=" + local))
                {
                    db.Open();
                    new SQLiteCommand("create table restored (x integer)", db).ExecuteNonQuery();
                }

                AsyncTask save = domains.GetSaveTask(null, null, null);
                Run(save);

                Assert.True(save.IsSuccess);
                using (SQLiteConnection db = new SQLiteConnection("Data Source=" + Path.Combine(standIn.Root, account, "DB/MM.sqlite")))
                {
                    db.Open();
                    Assert.Equal(1L, new SQLiteCommand("select count(*) from sqlite_master where name = 'restored'", db).ExecuteScalar());
                }
            }
        }

        [Fact]
        public void SavingTheWeChatDomainsInACommitTellsTheCallerWithItsState()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                WeChatManager wechat = (WeChatManager)((IOSDevice)standIn.Device).WeChatManager;
                WeChatAppDocDomainList domains = new WeChatAppDocDomainList(wechat);
                domains.AddFile("AppDomain-com.tencent.xin");
                object told = null;

                wechat.BeginTransaction();
                IAsyncTask save = domains.Save(delegate(object sender, SyncCompletedEventArgs e) { told = e.UserState; }, null, "caller");
                Assert.True(wechat.Commit().WaitDone());

                Assert.True(save.WaitDone());
                Assert.Equal("caller", told);
            }
        }
    }
}

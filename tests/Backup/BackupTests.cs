using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Contacts;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.SMS;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The backup jobs on one stand-in device: full backup, the database pull as the managers run
    /// it, the backup password, and the recovery of deleted rows from a pulled database.
    /// </summary>
    public class BackupTests : IClassFixture<StandInDevice>
    {
        private const string SmsFileId = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
        private readonly StandInDevice standIn;
        private readonly IOSDevice device;

        public BackupTests(StandInDevice standIn)
        {
            this.standIn = standIn;
            this.device = (IOSDevice)standIn.Device;
        }

        private string DevicePath(string path)
        {
            return Path.Combine(standIn.Root, path.TrimStart('/'));
        }

        private static void Run(AsyncTask task)
        {
            task.Start();
            task.WaitDone(60000);
            Assert.True(task.IsCompleted, "the task did not end");
        }

        [Fact]
        public void FullBackupWritesEveryFileUnderItsFileId()
        {
            string folder = Path.Combine(Path.GetTempPath(), "full-" + Guid.NewGuid().ToString("N"));
            string udidFolder = Path.Combine(folder, device.BaseDevice.UDID);
            try
            {
                FullBackupTask task = new FullBackupTask(device.BaseDevice, new DirectorySource(udidFolder),
                    new DirectoryStorage(folder), AppleBackupOptions.None, null, null);
                Run(task);

                Assert.True(task.IsSuccess, task.ErrorText);
                Assert.Equal(File.ReadAllBytes(DevicePath("/var/mobile/Library/SMS/sms.db")),
                    File.ReadAllBytes(Path.Combine(udidFolder, "3d", SmsFileId)));
                Assert.True(File.Exists(Path.Combine(udidFolder, "Manifest.plist")));
                Assert.True((bool)NSDictionary.FromFile(Path.Combine(udidFolder, "Status.plist"))["IsFullBackup"]);
                using (SQLiteConnection db = new SQLiteConnection("Data Source=" + Path.Combine(udidFolder, "Manifest.db")))
                {
                    db.Open();
                    SQLiteCommand select = new SQLiteCommand("select domain || '-' || relativePath from Files where fileID = @id", db);
                    select.Parameters.AddWithValue("@id", SmsFileId);
                    Assert.Equal("HomeDomain-Library/SMS/sms.db", select.ExecuteScalar());
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SmsManagerPullsItsDatabaseAfterTheBackupCheck()
        {
            string expected = Path.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, device.BaseDevice.UDID, "3d", SmsFileId);
            // No copy from an earlier pull of this process.
            if (File.Exists(expected))
            {
                File.Delete(expected);
            }
            IOSBackupCheckLoadTask check = Assert.IsType<IOSBackupCheckLoadTask>(
                device.SmsManager.CheckLoad(PurposeOfPrepareLoad.Initialize, null, null));
            Assert.True(check.WaitDone(60000) && check.IsSuccess);

            LoadSMSDBTask load = new LoadSMSDBTask(device.SmsManager, SyncLoadKind.Reload, true, null, null);
            Run(load);

            Assert.True(load.IsSuccess, load.ErrorText);
            Assert.Equal(expected, load.SMSDBPath);
            Assert.Equal(File.ReadAllBytes(DevicePath("/var/mobile/Library/SMS/sms.db")), File.ReadAllBytes(load.SMSDBPath));
            Assert.Equal(new FileInfo(load.SMSDBPath).Length, device.SmsManager.DBSize);
        }

        /// <summary>
        /// A copy written at most 10 s before the load started is used as it is; an older one is
        /// pulled again.
        /// </summary>
        [Fact]
        public void PullReusesOnlyARecentCopy()
        {
            LoadSMSDBTask first = new LoadSMSDBTask(device.SmsManager, SyncLoadKind.Reload, false, null, null);
            Run(first);
            Assert.True(first.IsSuccess, first.ErrorText);

            using (SQLiteConnection db = new SQLiteConnection("Data Source=" + DevicePath("/var/mobile/Library/SMS/sms.db")))
            {
                db.Open();
                new SQLiteCommand("update message set text = 'changed on the phone' where ROWID = 1", db).ExecuteNonQuery();
            }
            LoadSMSDBTask recent = new LoadSMSDBTask(device.SmsManager, SyncLoadKind.Reload, false, null, null);
            Run(recent);
            Assert.NotEqual(File.ReadAllBytes(DevicePath("/var/mobile/Library/SMS/sms.db")), File.ReadAllBytes(recent.SMSDBPath));

            File.SetLastWriteTime(recent.SMSDBPath, DateTime.Now.AddMinutes(-1));
            LoadSMSDBTask stale = new LoadSMSDBTask(device.SmsManager, SyncLoadKind.Reload, false, null, null);
            Run(stale);
            Assert.True(stale.IsSuccess, stale.ErrorText);
            Assert.Equal(File.ReadAllBytes(DevicePath("/var/mobile/Library/SMS/sms.db")), File.ReadAllBytes(stale.SMSDBPath));
        }

        private BackupPasswordTask ChangePassword(string oldPassword, string newPassword)
        {
            BackupPasswordTask task = new BackupPasswordTask(device.BaseDevice, oldPassword, newPassword, null, null);
            Run(task);
            return task;
        }

        [Fact]
        public void BackupPasswordIsSetChangedAndCleared()
        {
            Assert.True(ChangePassword(string.Empty, "first").IsSuccess);
            Assert.True(device.BaseDevice.Info.BackupWillEncrypt);
            Assert.True(ChangePassword("first", "second").IsSuccess);
            Assert.Equal("second", File.ReadAllText(Path.Combine(standIn.Folder, ".backup_password")));

            Assert.True(ChangePassword("second", string.Empty).IsSuccess);
            Assert.False(device.BaseDevice.Info.BackupWillEncrypt);
        }

        [Fact]
        public void WrongBackupPasswordIsRefused()
        {
            BackupPasswordTask set = ChangePassword(string.Empty, "secret");
            Assert.True(set.IsSuccess, set.ErrorCode + " " + set.ErrorText);
            try
            {
                BackupPasswordTask wrong = ChangePassword("guess", string.Empty);
                Assert.False(wrong.IsSuccess);
                Assert.Equal(207, wrong.ErrorCode);
                Assert.True(device.BaseDevice.Info.BackupWillEncrypt);
            }
            finally
            {
                Assert.True(ChangePassword("secret", string.Empty).IsSuccess);
            }
        }

        /// <summary>
        /// The backup check clears the password the program sets itself without asking anybody.
        /// </summary>
        [Fact]
        public void BackupCheckClearsTheProgramsOwnPassword()
        {
            Assert.True(ChangePassword(string.Empty, "checkclearpassword").IsSuccess);

            IOSBackupCheckLoadTask check = new IOSBackupCheckLoadTask(device, null, null);
            Run(check);

            Assert.True(check.IsSuccess, check.ErrorText);
            Assert.False(device.BaseDevice.Info.BackupWillEncrypt);
        }

        /// <summary>
        /// The backup check asks the step handler of the task that runs it for the password: a
        /// wrong one is asked again with the reason, and a cancel ends the check with -5.
        /// </summary>
        [Fact]
        public void BackupCheckTakesTheStepHandlersAnswer()
        {
            Assert.True(ChangePassword(string.Empty, "secret").IsSuccess);
            IOSBackupCheckLoadTask check = new IOSBackupCheckLoadTask(device, null, null);
            AsyncTask load = new AsyncTask((t, s) => t.ExecuteTask(check));
            List<object> reasons = new List<object>();
            load.StepChanging += (s, e) =>
            {
                reasons.Add(e.StepState);
                e.StepUserState = "guess";
                e.Cancel = reasons.Count > 1;
            };
            try
            {
                Run(load);
                Assert.Equal(new object[] { string.Empty, "password error" }, reasons);
                Assert.Equal(-5, check.ErrorCode);
            }
            finally
            {
                Assert.True(ChangePassword("secret", string.Empty).IsSuccess);
            }
        }

        /// <summary>
        /// Without the password the device clears it by a reboot: it drops the link, and the task
        /// reports that instead of an answer.
        /// </summary>
        [Fact]
        public void ClearingWithoutThePasswordRebootsTheDevice()
        {
            Assert.True(ChangePassword(string.Empty, "forgotten").IsSuccess);

            BackupClearPasswordTask clear = new BackupClearPasswordTask(device.BaseDevice, null, null);
            Run(clear);

            Assert.True(clear.IsSuccess && clear.WasRebooted);
            AsyncTask wait = AsyncTask.NewTask("reboot", t =>
            {
                device.RestoreManager.WaitReboot(t, false);
                return device.BaseDevice.IsArrived;
            }, null, null);
            Run(wait);
            Assert.True(wait.IsSuccess);
            Assert.False(device.BaseDevice.Info.BackupWillEncrypt);
        }

        [Fact]
        public void DeletedContactsAreRecoveredFromThePulledAddressBook()
        {
            using (SQLiteConnection db = new SQLiteConnection("Data Source=" + DevicePath("/var/mobile/Library/AddressBook/AddressBook.sqlitedb")))
            {
                db.Open();
                new SQLiteCommand("pragma secure_delete = off", db).ExecuteNonQuery();
                SQLiteCommand insert = new SQLiteCommand("insert into ABPerson (First, Last, Note) values (@first, 'Gone', @note)", db);
                for (int i = 0; i < 40; i++)
                {
                    insert.Parameters.Clear();
                    insert.Parameters.AddWithValue("@first", "Person" + i);
                    insert.Parameters.AddWithValue("@note", new string('n', 300));
                    insert.ExecuteNonQuery();
                }
                new SQLiteCommand("delete from ABPerson where Last = 'Gone'", db).ExecuteNonQuery();
            }
            GetUserDatabasesTask pull = new GetUserDatabasesTask(device, AMDeviceResKey.AMDeviceCommunication,
                Path.Combine(Path.GetTempPath(), "pull-" + Guid.NewGuid().ToString("N")), null, null);
            Run(pull);
            Assert.True(pull.IsSuccess, pull.ErrorText);

            string addressBook = Path.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder,
                device.BaseDevice.UDID, device.BaseDevice.GetBackupFilePath("31bb7ba8914766d4ba40d6dfb6113c8b614be442"));
            Run(new ContactDBRecoveryTask(device.ContactManager, addressBook));

            string[] recovered = device.ContactManager.Contacts.Cast<IContact>()
                .Where(c => c.FamilyName == "Gone").Select(c => c.GivenName).ToArray();
            Assert.Contains("Person7", recovered);
            Assert.Contains("Person39", recovered);
        }
    }
}

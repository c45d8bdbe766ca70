using System;
using System.IO;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Where a pulled file lands: named by its file id, from iOS 10 in the subfolder of the id's
    /// first two characters, before iOS 10 directly in the device's backup folder.
    /// </summary>
    public class BackupLayoutTests
    {
        private const string SmsFileId = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";

        [Fact]
        public void FileIdIsTheSha1OfDomainAndPath()
        {
            Assert.Equal(SmsFileId, BackupService.GetBackupFileId("HomeDomain", "Library/SMS/sms.db"));
        }

        [Fact]
        public void BeforeIOS10ThePulledFilesLieFlatBesideManifestMbdb()
        {
            using (StandInDevice standIn = new StandInDevice(folder =>
            {
                string lockdown = Path.Combine(folder, "lockdown.plist");
                // Another device (its own UDID) on iOS 9.
                File.WriteAllText(lockdown, File.ReadAllText(lockdown).Replace("<string>12.4.1</string>", "<string>9.3.5</string>")
                    .Replace("0f1e2d3c4b5a69788796a5b4c3d2e1f00a1b2c3d", "9f1e2d3c4b5a69788796a5b4c3d2e1f00a1b2c39"));
            }))
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                string backup = Path.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, device.BaseDevice.UDID);
                if (Directory.Exists(backup))
                {
                    Directory.Delete(backup, true);
                }
                GetUserDatabasesTask pull = new GetUserDatabasesTask(device, AMDeviceResKey.MobileSMS,
                    Path.Combine(Path.GetTempPath(), "pull-" + Guid.NewGuid().ToString("N")), null, null);
                pull.Start();

                Assert.True(pull.WaitDone(60000), pull.ErrorText);
                Assert.Equal(SmsFileId, device.BaseDevice.GetBackupFilePath(SmsFileId));
                Assert.Equal(File.ReadAllBytes(Path.Combine(standIn.Root, "var/mobile/Library/SMS/sms.db")),
                    File.ReadAllBytes(Path.Combine(backup, SmsFileId)));
                Assert.True(File.Exists(Path.Combine(backup, "Manifest.mbdb")));
                Assert.False(Directory.Exists(Path.Combine(backup, "3d")));
            }
        }
    }
}

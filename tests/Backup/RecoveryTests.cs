using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.SMS;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The recovery of rows deleted from a table page that stays in use (its freeblocks and the gap
    /// before its cell content), from the pulled database.
    /// </summary>
    public class RecoveryTests
    {
        [Fact]
        public void MessagesDeletedFromAPageInUseAreRecovered()
        {
            using (StandInDevice standIn = MessagesDevice.Start(folder =>
            {
                using (SQLiteConnection db = new SQLiteConnection("Data Source=" + Path.Combine(folder, "fs", SmsTests.SmsDb)))
                {
                    db.Open();
                    new SQLiteCommand("pragma secure_delete = off; delete from message where ROWID in (2, 4, 6)", db).ExecuteNonQuery();
                }
            }))
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                SMSManager sms = SmsTests.Load(standIn);
                SMSDBRecoveryTask task = new SMSDBRecoveryTask(sms.Threads, Path.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder,
                    device.BaseDevice.UDID, device.BaseDevice.GetBackupFilePath("3d0d7e5fb2ce288813306e4d4636395e047a3d28")));
                task.Start();
                Assert.True(task.WaitDone(60000));

                SmsItem[] items = sms.Threads.Cast<SmsThread>().SelectMany(t => t.Items.Cast<SmsItem>()).ToArray();
                Assert.Equal(new[] { "", "Dinner at seven", "Got it, thanks" },
                    items.Where(IRecoveryDataItemHelper.IsRecovered).Select(m => m.Body ?? "").OrderBy(b => b));
                Assert.Equal(new[] { 1, 3, 5, 7 }, items.Where(m => !IRecoveryDataItemHelper.IsRecovered(m)).Select(m => m.Id).OrderBy(i => i));
            }
        }
    }
}

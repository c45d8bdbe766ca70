using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.SMS;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The rules the SMS jobs rest on: thread kinds and their accounts, merged and group threads,
    /// and the database layout the iOS version picks.
    /// </summary>
    public class SmsRuleTests
    {
        [Fact]
        public void ThreadsMergeChatsOfOneNumberAndGroupsLeaveOutTheOwnNumber()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                SMSManager sms = SmsTests.Load(standIn);

                // The SMS chat 1 and the iMessage chat 3 share the number: one thread, its
                // messages in time order, of both kinds.
                SmsThread merged = sms.Threads.Find(1);
                Assert.Equal(new[] { 1, 3 }, merged.Record.Ids);
                Assert.Equal(new[] { 1, 5, 2 }, merged.Items.Cast<SmsItem>().Select(m => m.Id));
                Assert.Equal(SmsType.Unknow, merged.SmsType);
                Assert.Equal(SmsType.Madrid, sms.Threads.Find(new[] { "friend@example.com" }).SmsType);

                // The group's members less the device's own number (lockdown PhoneNumber).
                SmsThread group = sms.Threads.Find(4);
                Assert.Equal(new[] { "+8613800000001", "+8613800000002" }, group.Numbers.OrderBy(n => n));

                // The accounts of each kind come from the loaded threads.
                Assert.Equal("P:+8613800000000", sms.gSMSAccount_login);
                Assert.Equal("E:standin.user@example.com", sms.giMsgAccount_login);
            }
        }

        [Fact]
        public void NewMessagesTakeTheServiceAndAccountOfTheirThread()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                SMSManager sms = SmsTests.Load(standIn);
                sms.BeginTransaction();
                SmsThread friend = sms.Threads.Find(new[] { "friend@example.com" });
                friend.Items.Add(SmsType.iMessage, "friend@example.com", "Are you there?");
                friend.Save(null, null);
                SmsThread sms1 = sms.Threads.Find(1);
                sms1.Items.Add(SmsType.normal, "+8613800000001", "Call me");
                sms1.Save(null, null);

                Assert.True(sms.Commit().WaitDone());
                Assert.Equal(new[]
                {
                    "Are you there?|iMessage|E:standin.user@example.com|A1B2C3D4-5E6F-4A0B-8C1D-000000000002|2|2",
                    "Call me|SMS|P:+8613800000000|A1B2C3D4-5E6F-4A0B-8C1D-000000000001|1|1",
                }, MessagesDevice.Rows(standIn, SmsTests.SmsDb,
                    "select m.text, m.service, m.account, m.account_guid, m.handle_id, j.chat_id from message m " +
                    "join chat_message_join j on j.message_id = m.ROWID where m.ROWID > 7 order by m.text"));
            }
        }

        [Theory]
        [InlineData("4.3.5", "sms4.sql", typeof(SMSDB4))]
        [InlineData("5.1.1", "sms5.sql", typeof(SMSDB5))]
        public void TheOSVersionPicksTheDatabaseLayout(string version, string layout, Type expected)
        {
            using (StandInDevice standIn = MessagesDevice.Start(folder => StandInDevice.SetProductVersion(folder, version)))
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                string db = Path.Combine(standIn.Folder, "sms.db");
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + db))
                {
                    connection.Open();
                    using (SQLiteCommand command = new SQLiteCommand(File.ReadAllText(Path.Combine(StandInDevice.RepositoryRoot, "tests", "Messages", layout)), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }

                using (ZALRELIN.Device.IOS.SMS.ISMSDB smsdb = SMSUtils.GetSMSDB(device.BaseDevice, db, false))
                {
                    Assert.IsType(expected, smsdb);
                    IOSThreadRecord record = smsdb.GetThreads().First(t => !t.ismadrid);
                    Assert.Equal(new[] { "+8613800000001" }, record.numbers);
                    SmsThread thread = new SmsThread(device.SmsManager, record);
                    Assert.Equal(new[] { "Hello", "Hi" }, smsdb.GetItems(thread).Select(m => m.text));
                    Assert.Equal(new[] { SmsSendState.received, SmsSendState.sent }, smsdb.GetItems(thread).Select(m => m.sendstate).ToArray());
                }
            }
        }

        [Fact]
        public void AnEditedIOS4MessageKeepsItsReadState()
        {
            using (StandInDevice standIn = MessagesDevice.Start(folder => StandInDevice.SetProductVersion(folder, "4.3.5")))
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                string db = Path.Combine(standIn.Folder, "sms.db");
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + db))
                {
                    connection.Open();
                    using (SQLiteCommand command = new SQLiteCommand(File.ReadAllText(Path.Combine(StandInDevice.RepositoryRoot, "tests", "Messages", "sms4.sql")), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }

                using (ZALRELIN.Device.IOS.SMS.ISMSDB smsdb = SMSUtils.GetSMSDB(device.BaseDevice, db, false))
                {
                    // The received message was read and the other was sent: neither is unread.
                    SmsThread thread = new SmsThread(device.SmsManager, smsdb.GetThreads().Single());
                    foreach (IOSSmsRecord record in smsdb.GetItems(thread))
                    {
                        SmsItem item = new SmsItem(thread, record);
                        item.AcceptChanges();
                        item.Body += "!";
                        Assert.Equal(1, smsdb.UpdateMsg(item));
                    }

                    Assert.Equal(0, smsdb.GetThreads().Single().unreadcount);
                }
            }
        }
    }
}

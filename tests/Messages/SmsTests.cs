using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The SMS/iMessage jobs, run as a caller does against the sample device (sms.sql): list, edit,
    /// delete and delete all. Each write is committed, so the device's sms.db is rewritten by a
    /// restore (the device then reboots).
    /// </summary>
    public class SmsTests
    {
        internal const string SmsDb = "var/mobile/Library/SMS/sms.db";

        internal static SMSManager Load(StandInDevice standIn)
        {
            SMSManager sms = ((IOSDevice)standIn.Device).SmsManager;
            Assert.True(sms.Threads.Load(SyncLoadKind.Normal));
            return sms;
        }

        [Fact]
        public void ThreadsListTheirMessagesAndAttachments()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                SMSManager sms = Load(standIn);

                Assert.Equal(3, sms.Threads.Count);
                Assert.Equal(6, sms.SMSCount);
                SmsThread friend = sms.Threads.Find(new[] { "friend@example.com" });
                SmsItem picture = (SmsItem)friend.Items.Single();
                Assert.Equal(SmsType.iMessage, picture.SmsType);
                // The body "Look: " U+FFFC gives a text part, then the file of the attachment row.
                Assert.Equal(new[] { "Look: ", null }, picture.Attachments.Cast<Attachment>().Select(a => a.IsFile ? null : a.Title));
                Attachment file = (Attachment)picture.Attachments.Last();
                Assert.Equal("/var/mobile/Library/SMS/Attachments/3a/10/at_0_0B9E2C1A/IMG_0001.PNG", file.Path);
                Assert.Equal(MediaType.Image, file.MediaType);
                Assert.True(File.Exists(file.LocalPath));
                Assert.True(friend.Load(null, null).WaitDone());

                Assert.True(sms.AllSms.GetLoadTask(MobileResLoadWay.Normal, null, null).Start(true));
                Assert.Equal(6, sms.AllSms.Count);
            }
        }

        [Fact]
        public void AnEditedMessageIsWrittenToThePhone()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                SMSManager sms = Load(standIn);
                SmsThread thread = sms.Threads.Find(1);
                sms.BeginTransaction();
                ((SmsItem)thread.Items.Find(1)).Body = "Hello again";
                thread.Save(null, null);

                Assert.True(sms.Commit().WaitDone());
                Assert.Equal(new[] { "1|Hello again" }, MessagesDevice.Rows(standIn, SmsDb, "select ROWID, text from message where ROWID = 1"));
            }
        }

        [Fact]
        public void DeletedMessagesAndThreadsLeaveThePhone()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                SMSManager sms = Load(standIn);
                sms.BeginTransaction();
                SmsItem message = (SmsItem)sms.Threads.Find(1).Items.Find(2);
                message.Delete();
                message.Save(null, null);
                SmsThread thread = sms.Threads.Find(new[] { "friend@example.com" });
                thread.Delete();
                thread.Save(null, null);

                Assert.True(sms.Commit().WaitDone());
                Assert.Equal(new[] { "1", "4", "5", "6", "7" }, MessagesDevice.Rows(standIn, SmsDb, "select ROWID from message order by ROWID"));
                Assert.Equal(new[] { "1", "3", "4" }, MessagesDevice.Rows(standIn, SmsDb, "select ROWID from chat order by ROWID"));
                Assert.Empty(MessagesDevice.Rows(standIn, SmsDb, "select ROWID from attachment"));
            }
        }

        [Fact]
        public void ClearAllEmptiesThePhonesMessages()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                SMSManager sms = ((IOSDevice)standIn.Device).SmsManager;

                Assert.True(sms.ClearAll(null, null).WaitDone());
                Assert.Equal(0, sms.Threads.Count);
                Assert.Equal(0, sms.SMSCount);
                Assert.Equal(new[] { "0|0|0|0" }, MessagesDevice.Rows(standIn, SmsDb,
                    "select (select count(*) from message), (select count(*) from chat), (select count(*) from handle), (select count(*) from attachment)"));
            }
        }
    }
}

using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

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
        public void AFileAddedToAReceivedMessageGetsTheLeftSidePreview()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                SmsItem received = (SmsItem)Load(standIn).Threads.Find(1).Items.Find(1);
                Attachment photo = received.Attachments.Add("photo", "photo.jpg", "image/jpeg", MediaType.Image);

                Assert.NotEmpty(photo.LocalPath);
                Assert.EndsWith("-preview_v2-l@2x~iphone.png", photo.PreviewPath);
            }
        }

        [Fact]
        public void TheMessageListFailsWhenThePhoneGivesNoDatabase()
        {
            using (StandInDevice standIn = MessagesDevice.Start(folder => File.Delete(Path.Combine(folder, "fs", SmsDb))))
            {
                SMSManager sms = ((IOSDevice)standIn.Device).SmsManager;

                Assert.False(sms.AllSms.GetLoadTask(MobileResLoadWay.Normal, null, null).Start(true));
                Assert.Equal(SyncState.Failed, sms.AllSms.SyncState);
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
        public void AMessageInAChatWithoutAccountKeepsThePhonesAccounts()
        {
            // The iMessage chat names no account: saving it asks for the account of an empty
            // login, which must join the phone's message accounts, not replace them.
            using (StandInDevice standIn = MessagesDevice.Start(folder =>
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(folder, "fs", SmsDb)))
                {
                    connection.Open();
                    using (SQLiteCommand command = new SQLiteCommand("update chat set account_login = null where ROWID = 2", connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }))
            {
                SMSManager sms = Load(standIn);
                sms.BeginTransaction();
                SmsThread friend = sms.Threads.Find(new[] { "friend@example.com" });
                friend.Items.Add(SmsType.iMessage, "friend@example.com", "Are you there?");
                friend.Save(null, null);

                Assert.True(sms.Commit().WaitDone());
                NSDictionary accounts = NSDictionary.FromFile(Path.Combine(standIn.Root, "var/mobile/Library/Preferences/com.apple.imservice.SMS.plist")).TryGetDict("Accounts");
                List<string> logins = new List<string>();
                foreach (KeyValuePair<string, object> account in accounts)
                {
                    logins.Add(((NSDictionary)account.Value).TryGetString("LoginAs"));
                }
                Assert.Contains("P:+8613800000000", logins);
                Assert.Contains("E:standin.user@example.com", logins);
            }
        }

        [Fact]
        public void AnEditReachesAPhoneWhoseLocaleNamesAScript()
        {
            // The restore that writes the edit adds the setup assistant's record, whose guessed
            // country comes from the region of the locale: CN from zh-Hans_CN.
            using (StandInDevice standIn = MessagesDevice.Start(folder =>
            {
                string lockdown = Path.Combine(folder, "lockdown.plist");
                File.WriteAllText(lockdown, File.ReadAllText(lockdown).Replace("<string>zh_CN</string>", "<string>zh-Hans_CN</string>"));
            }))
            {
                SMSManager sms = Load(standIn);
                SmsThread thread = sms.Threads.Find(1);
                sms.BeginTransaction();
                ((SmsItem)thread.Items.Find(1)).Body = "Hello again";
                thread.Save(null, null);

                Assert.True(sms.Commit().WaitDone());
                NSDictionary buddy = NSDictionary.FromFile(Path.Combine(standIn.Root, "var/mobile/Library/Preferences/com.apple.purplebuddy.plist"));
                Assert.Equal(new object[] { "CN" }, buddy.TryGetDict("GuessedCountry").TryGetArray("countries").Cast<object>());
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

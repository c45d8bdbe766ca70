using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Viber's conversations and calls, read from the sample device's Contacts.data
    /// (stubs/sample/sql/Contacts.data.sql) through a backup of the app and its group.
    /// </summary>
    public class ViberTests : IClassFixture<StandInDevice>
    {
        private readonly StandInDevice standIn;
        private readonly ViberManager manager;

        public ViberTests(StandInDevice standIn)
        {
            this.standIn = standIn;
            manager = (ViberManager)((IOSDevice)standIn.Device).ViberManager;
        }

        private ViberThread LoadThread(int id)
        {
            Assert.True(manager.Threads.Load(null, null).WaitDone());
            return manager.Threads.OfType<ViberThread>().Single(t => t.Id == id);
        }

        [Fact]
        public void LoadReadsTheConversationsWithTheirAttachments()
        {
            ViberThread ada = LoadThread(1);

            Assert.Equal(2, manager.Threads.Count);
            Assert.Equal(5, manager.MsgCount);
            Assert.True(ada.Load(null, null).WaitDone());
            ViberMsgItem[] items = ada.Items.OfType<ViberMsgItem>().ToArray();
            Assert.Equal(new[] { "Viber hi", "Photo for you", "From my camera roll" }, items.Select(m => m.Body));
            Assert.Equal("+15550101", items[0].Number);
            Assert.Equal("+15550101", items[1].ToNumber);

            ViberAttachment picture = items[1].Attachments.OfType<ViberAttachment>().Single();
            Assert.Equal(MediaType.Image, picture.MediaType);
            Assert.Equal(File.ReadAllText(Path.Combine(standIn.Root, "var/mobile/Containers/Data/Application/3C4D5E6F-0002-4A5B-8C6D-7E8F9A0B1C02", picture.Path)),
                File.ReadAllText(picture.LocalPath));
        }

        [Fact]
        public void CameraRollAttachmentMissingFromTheBackupIsFetchedFromThePhone()
        {
            ViberMsgItem item = LoadThread(1).Items.OfType<ViberMsgItem>().Last();

            ViberAttachment photo = item.Attachments.OfType<ViberAttachment>().Single();
            Assert.Equal("Media/DCIM/100APPLE/IMG_0001.TXT", photo.Path);
            Assert.Equal(File.ReadAllText(Path.Combine(standIn.Root, "var/mobile", photo.Path)), File.ReadAllText(photo.LocalPath));
        }

        [Fact]
        public void GroupConversationHasTheNumbersOfItsMembers()
        {
            ViberThread team = LoadThread(2);

            Assert.Equal(new[] { "+15550101", "+15550102" }, team.Numbers);
            Assert.Equal(new[] { "+15550101", "+15550102" }, team.Items.OfType<ViberMsgItem>().Select(m => m.Number));
        }

        [Fact]
        public void ThreadIdOfAMessageIsItsConversationsId()
        {
            ViberThread team = LoadThread(2);
            ViberMsgItem item = team.Items.OfType<ViberMsgItem>().First();
            int id = item.Id;

            Assert.Equal(2, item.ThreadId);
            item.ThreadId = team.Id;
            Assert.Same(item, team.Items.Find(id));
        }

        [Fact]
        public void CallLogsLoadReadsTheCalls()
        {
            Assert.True(manager.CallLogs.Load(null, null).WaitDone());

            ViberCallItem[] calls = manager.CallLogs.OfType<ViberCallItem>().ToArray();
            Assert.Equal(new[] { CallType.Incoming, CallType.Missed, CallType.Outgoing }, calls.Select(c => c.CallType).ToArray());
            Assert.Equal("+15550102", calls[1].Number);
            Assert.Equal(TimeSpan.FromSeconds(65), calls[0].Duration);
            Assert.Equal(new DateTime(2019, 1, 1, 1, 51, 40, DateTimeKind.Utc), calls[0].Time.ToUniversalTime());
        }

        [Fact]
        public void DeleteAndClearChangeTheListsButNotThePhone()
        {
            string database = Path.Combine(standIn.Root, "var/mobile/Containers/Shared/AppGroup/3C4D5E6F-0003-4A5B-8C6D-7E8F9A0B1C03/com.viber/database/Contacts.data");
            byte[] before = File.ReadAllBytes(database);
            Assert.True(manager.CallLogs.Load(null, null).WaitDone());
            ViberCallItem missed = manager.CallLogs.OfType<ViberCallItem>().Single(c => c.CallType == CallType.Missed);

            manager.BeginTransaction();
            Assert.True(manager.CallLogs.Remove(missed));
            manager.CallLogs.Save(null, null);
            Assert.True(manager.Commit().WaitDone());
            Assert.Equal(DataItemState.Deleted, missed.ItemState);
            Assert.Equal(2, manager.CallLogs.ExitsCount);

            LoadThread(1);
            Assert.True(manager.ClearAll(null, null).WaitDone());
            Assert.Equal(0, manager.Threads.Count);
            Assert.Equal(0, manager.MsgCount);
            Assert.Equal(before, File.ReadAllBytes(database));
        }
    }
}

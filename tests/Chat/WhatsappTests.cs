using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// WhatsApp's chats, read from ChatStorage.sqlite of the sample device (stubs/sample/sql) through
    /// a backup of the app's group.
    /// </summary>
    public class WhatsappTests : IClassFixture<StandInDevice>
    {
        private const string Group = "fs/var/mobile/Containers/Shared/AppGroup/5B6C7D8E-9F0A-4B1C-8D2E-3F4A5B6C7D01";

        private readonly StandInDevice standIn;
        private readonly WhatsappManager manager;

        public WhatsappTests(StandInDevice standIn)
        {
            this.standIn = standIn;
            manager = (WhatsappManager)((IOSDevice)standIn.Device).WhatsappManager;
        }

        private WhatsappThread LoadThread(int id)
        {
            Assert.True(manager.Threads.Load(null, null).WaitDone());
            return manager.Threads.OfType<WhatsappThread>().Single(t => t.Id == id);
        }

        [Fact]
        public void LoadReadsTheChatsWithTheirMessagesAndMedia()
        {
            WhatsappThread ada = LoadThread(1);

            Assert.Equal(SyncState.Synced, manager.Threads.SyncState);
            Assert.Equal(2, manager.Threads.Count);
            Assert.Equal(5, manager.MsgCount);
            Assert.Equal(new[] { "8613800000001" }, ada.Numbers);
            Assert.Equal(new[] { "Hi there", string.Empty, "See you" }, ada.Items.OfType<WhatsappMsgItem>().Select(m => m.Body));
            Assert.True(ada.Load(null, null).WaitDone());
            Assert.Equal(3, ada.Items.Count);

            WhatsappMsgItem sent = ada.Items.OfType<WhatsappMsgItem>().ElementAt(1);
            Assert.Equal("8613800000001", sent.ToNumber);
            WhatsappAttachment photo = sent.Attachments.OfType<WhatsappAttachment>().Single();
            Assert.Equal(MediaType.Image, photo.MediaType);
            Assert.Equal("Holiday", photo.Title);
            Assert.Equal(File.ReadAllText(Path.Combine(standIn.Folder, Group, photo.Path)), File.ReadAllText(photo.LocalPath));
        }

        [Fact]
        public void GroupChatHasItsMembersAndEachReceivedMessageItsSender()
        {
            WhatsappThread family = LoadThread(2);

            Assert.Equal(new[] { "8613800000001", "8613800000002" }, family.Numbers);
            Assert.Same(family, manager.Threads.Find(new[] { "8613800000002", "8613800000001" }));
            WhatsappMsgItem[] items = family.Items.OfType<WhatsappMsgItem>().ToArray();
            Assert.Equal("8613800000002", items[0].Number);
            Assert.Equal(string.Empty, items[1].Number);
        }

        [Fact]
        public void SettingAMessagesThreadIdKeepsItsOwnId()
        {
            WhatsappThread family = LoadThread(2);
            WhatsappMsgItem item = family.Items.OfType<WhatsappMsgItem>().First();
            int id = item.Id;

            item.ThreadId = family.Id;
            Assert.Same(item, family.Items.Find(id));
        }

        [Fact]
        public void DeleteAndClearChangeTheListButNotThePhone()
        {
            string database = Path.Combine(standIn.Folder, Group, "ChatStorage.sqlite");
            byte[] before = File.ReadAllBytes(database);
            WhatsappThread ada = LoadThread(1);

            manager.BeginTransaction();
            Assert.True(((IMsgThreadList)manager.Threads).Remove(ada));
            ada.Save(null, null);
            Assert.True(manager.Commit().WaitDone());
            Assert.Equal(DataItemState.Deleted, ada.ItemState);
            Assert.Equal(1, manager.Threads.ExitsCount);
            // The commit marked the count out of date: it is counted from the loaded threads.
            Assert.True(manager.Threads.StatItem.IsDirtied);

            Assert.True(manager.ClearAll(null, null).WaitDone());
            Assert.Equal(0, manager.Threads.Count);
            Assert.Equal(0, manager.MsgCount);
            Assert.Equal(before, File.ReadAllBytes(database));
        }
    }
}

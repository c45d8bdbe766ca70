using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// LINE's chats, read from the sample device's Line.sqlite (stubs/sample/sql/Line.sql), found
    /// through the account in LINE's group preferences, by a backup of the app and its group.
    /// </summary>
    public class LineTests : IClassFixture<StandInDevice>
    {
        private const string AccountFolder = "var/mobile/Containers/Shared/AppGroup/4D5E6F7A-0003-4A5B-8C6D-7E8F9A0B1C03/Library/Application Support/PrivateStore/P_u0f1e2d3c4b5a69788796a5b4c3d2e1f0";
        private const string Ada = "u1a2b3c4d5e6f708192a3b4c5d6e7f801";

        private readonly StandInDevice standIn;
        private readonly LineManager manager;

        public LineTests(StandInDevice standIn)
        {
            this.standIn = standIn;
            manager = (LineManager)((IOSDevice)standIn.Device).LineManager;
        }

        private LineThread LoadThread(int id)
        {
            Assert.True(manager.Threads.Load(null, null).WaitDone());
            return manager.Threads.OfType<LineThread>().Single(t => t.Id == id);
        }

        [Fact]
        public void LoadReadsTheChatsWithTheirPictures()
        {
            LineThread ada = LoadThread(1);

            Assert.Equal(2, manager.Threads.Count);
            Assert.Equal(4, manager.MsgCount);
            Assert.Equal(Ada, ada.UID);
            Assert.True(ada.Load(null, null).WaitDone());
            LineMsgItem[] items = ada.Items.OfType<LineMsgItem>().ToArray();
            Assert.Equal("Hello from LINE", items[0].Body);
            Assert.Equal(Ada, items[0].Number);
            Assert.Equal(Ada, items[1].ToNumber);

            LineAttachment picture = items[1].Attachments.OfType<LineAttachment>().Single();
            Assert.Equal(MediaType.Image, picture.MediaType);
            string file = Path.Combine(standIn.Root, AccountFolder, "Message Attachments", Ada, "9000000000002");
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(picture.LocalPath));
            Assert.Equal(File.ReadAllText(file + ".thumb"), File.ReadAllText(((ZALRELIN.Device.Base.ILocalAttachment)picture).AttachmentRecord.localthumb));
        }

        [Fact]
        public void GroupMessagesNameTheirSender()
        {
            LineThread group = LoadThread(2);

            Assert.Equal(new[] { "u2b3c4d5e6f708192a3b4c5d6e7f80912", Ada }, group.Items.OfType<LineMsgItem>().Select(m => m.Number));
            Assert.Equal("Hi team", group.Snippet);
        }

        [Fact]
        public void SettingAMessagesThreadIdKeepsItsOwnId()
        {
            LineThread group = LoadThread(2);
            LineMsgItem item = group.Items.OfType<LineMsgItem>().First();
            int id = item.Id;

            item.ThreadId = group.Id;
            Assert.Same(item, group.Items.Find(id));
        }

        [Fact]
        public void DeleteAndClearChangeTheListButNotThePhone()
        {
            string database = Path.Combine(standIn.Root, AccountFolder, "Messages/Line.sqlite");
            byte[] before = File.ReadAllBytes(database);
            LineThread ada = LoadThread(1);

            manager.BeginTransaction();
            Assert.True(((IMsgThreadList)manager.Threads).Remove(ada));
            ada.Save(null, null);
            Assert.True(manager.Commit().WaitDone());
            Assert.Equal(DataItemState.Deleted, ada.ItemState);
            Assert.True(manager.Threads.StatItem.IsDirtied);

            Assert.True(manager.ClearAll(null, null).WaitDone());
            Assert.Equal(0, manager.Threads.Count);
            Assert.Equal(0, manager.MsgCount);
            Assert.Equal(before, File.ReadAllBytes(database));
        }
    }
}

using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// WeChat's chats and contacts, read from the account folder of the sample device's WeChat
    /// container (stubs/sample/sql/MM.sql, session.sql, WCDB_Contact.sql) through a backup.
    /// </summary>
    public class WeChatTests : IClassFixture<StandInDevice>
    {
        private const string Account = "fs/var/mobile/Containers/Data/Application/1A2B3C4D-0002-4A5B-8C6D-7E8F9A0B1C02/Documents/34e7c027cd55b3bfe587c416c46ec615";

        private readonly StandInDevice standIn;
        private readonly WeChatManager manager;

        public WeChatTests(StandInDevice standIn)
        {
            this.standIn = standIn;
            manager = (WeChatManager)((IOSDevice)standIn.Device).WeChatManager;
        }

        private WeChatThread LoadThread(string id)
        {
            Assert.True(manager.Threads.Load(null, null).WaitDone());
            return manager.Threads.OfType<WeChatThread>().Single(t => t.Id == id);
        }

        [Fact]
        public void LoadReadsTheChatsWithTheirMessagesAndMedia()
        {
            WeChatThread ada = LoadThread("wxid_ada01");

            Assert.Equal(SyncState.Synced, manager.Threads.SyncState);
            Assert.Equal(2, manager.Threads.Count);
            Assert.Equal(6, manager.MsgCount);
            Assert.True(ada.Load(null, null).WaitDone());
            WeChatMsgItem[] items = ada.Items.OfType<WeChatMsgItem>().ToArray();
            Assert.Equal(new[] { "Hi from Ada", "Nice picture" }, new[] { items[0].Body, items[2].Body });
            Assert.Equal("wxid_ada01", items[0].Number);
            Assert.Equal("wxid_ada01", items[1].ToNumber);

            WeChatAttachment picture = items[1].Attachments.OfType<WeChatAttachment>().Single();
            Assert.Equal(MediaType.Image, picture.MediaType);
            Assert.Equal(File.ReadAllText(Path.Combine(standIn.Folder, Account, "Img/83dc0adf9e5e1a9cca92228e65370908/2.pic")), File.ReadAllText(picture.LocalPath));
            Assert.True(File.Exists(((ZALRELIN.Device.Base.ILocalAttachment)picture).AttachmentRecord.localthumb));
        }

        [Fact]
        public void AnAddedAttachmentKeepsItsTitleFileAndTypes()
        {
            WeChatMsgItem message = LoadThread("wxid_ada01").Items.OfType<WeChatMsgItem>().First();

            WeChatAttachment added = (WeChatAttachment)message.Attachments.Add("Holiday", "holiday.jpg", "image/jpeg", MediaType.Image);

            Assert.Equal(new[] { "Holiday", "holiday.jpg", "image/jpeg", "jpg" }, new[] { added.Title, added.FileName, added.MimeType, added.Extension });
            Assert.Equal(MediaType.Image, added.MediaType);
        }

        [Fact]
        public void ChatRoomMessagesNameTheirSender()
        {
            WeChatThread room = LoadThread("20181203001@chatroom");

            WeChatMsgItem[] items = room.Items.OfType<WeChatMsgItem>().ToArray();
            Assert.Equal("wxid_bob02", items[0].Number);
            Assert.Equal("Hello group", items[0].Body);
            Assert.Equal(string.Empty, items[1].Number);
            Assert.Equal(MsgType.Audio, items[2].MsgType);
            Assert.Equal(MediaType.Audio, items[2].Attachments.OfType<WeChatAttachment>().Single().MediaType);
            Assert.DoesNotContain("wxid_ada01", room.Snippet);
        }

        [Fact]
        public void ContactsLoadReadsNamesTypesAndHeadImages()
        {
            Assert.True(manager.Contacts.Load(null, null).WaitDone());

            Assert.Equal(5, manager.Contacts.Count);
            WeChatContactItem ada = manager.Contacts.Find("wxid_ada01");
            Assert.Equal("Ada L.", ada.Account);
            Assert.Equal("ada_w", ada.WeChatId);
            Assert.Equal("http://wx.qlogo.cn/mmhead/ada/132", ada.HeadImages[0]);
            Assert.Equal(WechatContactType.ChatRoom, manager.Contacts.Find("20181203001@chatroom").Type);
            Assert.Equal(WechatContactType.OfficialAccount, manager.Contacts.Find("gh_standinnews").Type);
        }

        [Fact]
        public void AccountIsSetAndTakenAsACopy()
        {
            manager.SetWeChatAccount("wxid_standin01", "+8613900000000", "Stand-in");
            Assert.Equal("wxid_standin01", manager.Account.Id);
            Assert.Equal("Stand-in", manager.Account.Name);

            WeChatAccount other = new WeChatAccount("wxid_other", "+8613900000001", "Other");
            manager.Account = other;
            other.Name = "Changed";
            Assert.Equal("Other", manager.Account.Name);
        }

        [Fact]
        public void DeleteIsCommittedAndClearAllHasNoTask()
        {
            WeChatThread ada = LoadThread("wxid_ada01");

            manager.BeginTransaction();
            Assert.True(((IMsgThreadList)manager.Threads).Remove(ada));
            ada.Save(null, null);
            Assert.True(manager.Commit().WaitDone());
            Assert.Equal(DataItemState.Deleted, ada.ItemState);
            Assert.True(manager.Threads.StatItem.IsDirtied);

            Assert.Null(manager.ClearAll(null, null));
            Assert.Equal(2, manager.Threads.Count);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Kik's chats and account, read from the sample device's Kik preferences and kik.sqlite
    /// (stubs/sample/sql/kik.sql) through a backup of the app and its group.
    /// </summary>
    public class KikTests : IClassFixture<StandInDevice>
    {
        private const string AccountFolder = "fs/var/mobile/Containers/Shared/AppGroup/2B3C4D5E-0003-4A5B-8C6D-7E8F9A0B1C03/cores/private/kc7d2e9f4a1b";

        private readonly StandInDevice standIn;
        private readonly IOSDevice device;

        public KikTests(StandInDevice standIn)
        {
            this.standIn = standIn;
            device = (IOSDevice)standIn.Device;
        }

        [Fact]
        public void LoadReadsTheChatsTheirAttachmentsAndTheAccount()
        {
            KikManager manager = (KikManager)device.KikManager;
            Assert.True(manager.Threads.Load(null, null).WaitDone());

            Assert.Equal(2, manager.Threads.Count);
            Assert.Equal(4, manager.MsgCount);
            KikThread ada = manager.Threads.Find(1);
            Assert.Equal(new[] { "ada_kik" }, ada.Numbers);
            Assert.True(ada.Load(null, null).WaitDone());
            KikMsgItem[] items = ada.Items.OfType<KikMsgItem>().ToArray();
            Assert.Equal(new[] { "Hey Kim", "Look at this", "Cool" }, items.Select(m => m.Body));
            Assert.Equal("ada_kik", items[1].ToNumber);
            KikAttachment file = items[1].Attachments.OfType<KikAttachment>().Single();
            Assert.Equal(File.ReadAllText(Path.Combine(standIn.Folder, AccountFolder, "attachments", file.FileName)), File.ReadAllText(file.LocalPath));

            Assert.Equal("standin_kik", manager.Account.UserName);
            Assert.Equal("kim@example.com", manager.Account.Email);
            Assert.Equal("+15550100", manager.Account.PhoneNumber);
            Assert.Equal("StandKim", manager.Account.FullName);
            Assert.Equal(new DateTime(2019, 1, 1, 0, 0, 0, DateTimeKind.Utc), manager.Account.LoginTime.ToUniversalTime());
        }

        [Fact]
        public void SettingAMessagesThreadIdKeepsItsOwnId()
        {
            KikManager manager = (KikManager)device.KikManager;
            Assert.True(manager.Threads.Load(null, null).WaitDone());
            KikThread grace = manager.Threads.Find(2);
            Assert.True(grace.Load(null, null).WaitDone());
            KikMsgItem item = grace.Items.OfType<KikMsgItem>().First();
            int id = item.Id;

            item.ThreadId = grace.Id;
            Assert.Same(item, grace.Items.Find(id));
        }

        [Fact]
        public void AccountWithoutADatabaseIsReadButTheLoadFails()
        {
            string database = Path.Combine(standIn.Folder, AccountFolder, "kik.sqlite");
            File.Move(database, database + ".away");
            try
            {
                KikManager manager = new KikManager(device);
                Assert.False(manager.Threads.Load(null, null).WaitDone());
                Assert.Equal(SyncState.None, manager.Threads.SyncState);
                Assert.Equal(0, manager.Threads.Count);
                Assert.Equal("standin_kik", manager.Account.UserName);
                Assert.Equal("Kim", manager.Account.FirstName);
            }
            finally
            {
                File.Move(database + ".away", database);
            }
        }

        [Fact]
        public void DeleteAndClearChangeTheListButNotThePhone()
        {
            KikManager manager = (KikManager)device.KikManager;
            string database = Path.Combine(standIn.Folder, AccountFolder, "kik.sqlite");
            byte[] before = File.ReadAllBytes(database);
            Assert.True(manager.Threads.Load(null, null).WaitDone());
            KikThread grace = manager.Threads.Find(2);

            manager.BeginTransaction();
            Assert.True(((IMsgThreadList)manager.Threads).Remove(grace));
            grace.Save(null, null);
            Assert.True(manager.Commit().WaitDone());
            Assert.Equal(DataItemState.Deleted, grace.ItemState);
            Assert.True(manager.Threads.StatItem.IsDirtied);

            Assert.True(manager.ClearAll(null, null).WaitDone());
            Assert.Equal(0, manager.Threads.Count);
            Assert.Equal(0, manager.MsgCount);
            Assert.Equal(before, File.ReadAllBytes(database));
        }

        [Fact]
        public void SavingAChangedChatAndMessageHandsEachItemToItsHandler()
        {
            KikManager manager = new KikManager(device);
            Assert.True(manager.Threads.Load(null, null).WaitDone());
            KikThread ada = manager.Threads.Find(1);
            KikThread grace = manager.Threads.Find(2);
            Assert.True(ada.Load(null, null).WaitDone());
            KikMsgItem message = ada.Items.OfType<KikMsgItem>().First();
            List<object> saved = new List<object>();
            SyncItemCompletedHandler done = (sender, e) => { lock (saved) saved.Add(e.Item); };

            manager.BeginTransaction();
            message.Delete();
            message.Save(done, null);
            Assert.True(((IMsgThreadList)manager.Threads).Remove(grace));
            grace.Save(done, null);
            Assert.True(manager.Commit().WaitDone());

            Assert.Contains(message, saved);
            Assert.Contains(grace, saved);
        }
    }
}

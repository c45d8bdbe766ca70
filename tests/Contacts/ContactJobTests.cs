using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The contacts jobs, run as a caller does: from the started listener to the device's
    /// ContactManager, against a fresh stand-in device each (the jobs change its records).
    /// </summary>
    public class ContactJobTests : IDisposable
    {
        private readonly StandInDevice standIn = new StandInDevice();

        public ContactJobTests()
        {
            PimJobs.ForgetPulledDatabases((IOSDevice)standIn.Device);
        }

        public void Dispose()
        {
            standIn.Dispose();
        }

        private ContactManager Manager
        {
            get { return ((IOSDevice)standIn.Device).ContactManager; }
        }

        /// <summary>
        /// The device's com.apple.Contacts records (record id -> record) as mobilesync keeps them.
        /// </summary>
        private NSDictionary DeviceRecords()
        {
            return (NSDictionary)NSDictionary.FromFile(Path.Combine(standIn.Folder, "sync", "com.apple.Contacts.plist"));
        }

        private static string Phones(Contact contact)
        {
            return string.Join(",", contact.PhoneNumbers.Select(p => p.Name + "=" + p.Value));
        }

        private static AsyncTask Commit(ContactManager manager)
        {
            AsyncTask commit = (AsyncTask)manager.Commit();
            Assert.True(commit.WaitDone(), commit.ErrorText);
            return commit;
        }

        [Fact]
        public void LoadMergesTheSyncRecordsWithTheAddressBookDatabase()
        {
            ContactManager manager = Manager;
            Assert.True(manager.Load(null, null).WaitDone());

            Assert.Equal(SyncState.Synced, manager.SyncState);
            // Phone and e-mail labels read as label ids ("3" mobile, "2" work), the user's own as text.
            Contact ada = manager.Contacts.Find(1);
            Assert.Equal("3=+8613800000001,2=+442079460000,Lab=+442079460001", Phones(ada));
            Assert.Equal("2=ada@example.com", string.Join(",", ada.Emails.Select(e => e.Name + "=" + e.Value)));
            Assert.Equal("London", ada.Addresses.Single().City);
            Assert.NotNull(ada.PictureData);
            // The iCloud store's card comes from the database only.
            Assert.Equal(new[] { "1", "2", "3" }, manager.Contacts.Select(c => ((Contact)c).Key));
            Assert.Equal(new[] { "Local", "standin.user@example.com" }, manager.Accounts.Select(a => a.Name));
            ContactGroup friends = (ContactGroup)manager.Groups.Single();
            Assert.Equal("Friends", friends.Name);
            Assert.Equal(new[] { "1", "2" }, friends.MemberIds);
            Assert.NotEmpty(manager.Labels);
            Assert.Same(manager.Contacts.Find(2), manager.Contacts.FindByNumber("+86 138 0000 0002"));
        }

        [Fact]
        public void LoadWayLoadReadsTheSyncRecordsOnly()
        {
            ContactManager manager = Manager;
            Assert.True(manager.Load(MobileResLoadWay.Load, null, null).WaitDone());

            Assert.Equal(new[] { "Ada Lovelace", "Zhang Wei" }, manager.Contacts.Select(c => c.GivenName + " " + c.FamilyName));
            Assert.Equal("3=+8613800000001,2=+442079460000,Lab=+442079460001", Phones(manager.Contacts.Find(1)));
            Assert.Equal(new[] { "1", "2" }, ((ContactGroup)manager.Groups.Single()).MemberIds);
            // No database was pulled.
            Assert.Equal(0, manager.DBSize);
        }

        [Fact]
        public void AddedContactAndGroupTakeTheDeviceIds()
        {
            ContactManager manager = Manager;
            Assert.True(manager.Load(null, null).WaitDone());
            manager.BeginTransaction();
            Contact grace = (Contact)manager.Contacts.Add("Grace", null, "Hopper");
            grace.PhoneNumbers.Add(3, "+15550100");
            grace.PhoneNumbers.Add("Lab", "+15550101");
            ContactGroup navy = (ContactGroup)manager.Groups.Add("Navy");
            grace.Groups.Add(navy.Id);
            navy.Save(null, null);
            grace.Save(null, null);
            Commit(manager);

            // The next free id: the iCloud store's card holds 3.
            Assert.Equal("4", grace.Key);
            Assert.Equal("Group/2", navy.Key);
            Assert.Equal(new[] { "4" }, navy.MemberIds);
            Assert.False(grace.HasChange);
            NSDictionary records = DeviceRecords();
            Assert.Equal("Hopper", ((NSDictionary)records["4"])["last name"]);
            Assert.Equal(new object[] { "4" }, ((NSArray)((NSDictionary)records["Group/2"])["members"]).Cast<object>());
            NSDictionary lab = (NSDictionary)records["3/4/1"];
            Assert.Equal(new object[] { "other", "Lab", "+15550101" }, new[] { lab["type"], lab["label"], lab["value"] });

            // Read back from the device, the new card has its numbers under the same labels and its
            // group, beside the iCloud card.
            PimJobs.ForgetPulledDatabases((IOSDevice)standIn.Device);
            Assert.True(manager.Load(null, null).WaitDone());
            Assert.Equal(new[] { "1", "2", "3", "4" }, manager.Contacts.Select(c => ((Contact)c).Key));
            Assert.Equal("3=+15550100,Lab=+15550101", Phones(manager.Contacts.Find(4)));
            Assert.Equal(new[] { "4" }, ((ContactGroup)manager.Groups.Single(g => g.Name == "Navy")).MemberIds);
        }

        [Fact]
        public void EditedAndDeletedItemsReachTheDevice()
        {
            ContactManager manager = Manager;
            Assert.True(manager.Load(null, null).WaitDone());
            manager.BeginTransaction();
            Contact ada = manager.Contacts.Find(1);
            ada.FamilyName = "King";
            ada.PhoneNumbers[0].Value = "+8613800000009";
            ada.Emails.Add(1, "ada@home.example");
            ((Contact.NormalProperty)ada.Websites.Single()).Delete();
            ada.Save(null, null);
            Contact wei = manager.Contacts.Find(2);
            wei.Delete();
            wei.Save(null, null);
            ContactGroup friends = (ContactGroup)manager.Groups.Single();
            friends.Name = "Old friends";
            friends.Save(null, null);
            Commit(manager);

            Assert.False(ada.HasChange || friends.HasChange);
            Assert.Null(manager.Contacts.Find(2));
            NSDictionary records = DeviceRecords();
            NSDictionary adaRecord = (NSDictionary)records["1"];
            // The columns the edit left alone are sent as they were.
            Assert.Equal(new object[] { "King", "Analytical Engines" }, new[] { adaRecord["last name"], adaRecord["company name"] });
            Assert.Equal("+8613800000009", ((NSDictionary)records["3/1/0"])["value"]);
            Assert.Equal("ada@home.example", ((NSDictionary)records["4/1/1"])["value"]);
            Assert.False(records.ContainsKey("22/1/0"));
            Assert.False(records.ContainsKey("2") || records.ContainsKey("3/2/0"));
            Assert.Equal("Old friends", ((NSDictionary)records["Group/1"])["name"]);
        }

        [Fact]
        public void AGroupTheDeviceRefusesStaysAddedWhileTheRestIsSaved()
        {
            ContactManager manager = Manager;
            Assert.True(manager.Load(MobileResLoadWay.Load, null, null).WaitDone());
            manager.BeginTransaction();
            ContactGroup unnamed = (ContactGroup)manager.Groups.Add();
            ContactGroup named = (ContactGroup)manager.Groups.Add("Club");
            SyncResult unnamedResult = SyncResult.Doing;
            SyncResult namedResult = SyncResult.Doing;
            unnamed.Save((s, e) => unnamedResult = e.Result, null);
            named.Save((s, e) => namedResult = e.Result, null);
            Commit(manager);

            Assert.Equal(SyncResult.Failed, unnamedResult);
            Assert.Equal(DataItemState.Added, unnamed.ItemState);
            Assert.Equal(SyncResult.Success, namedResult);
            Assert.Equal("Group/2", named.Key);
            Assert.Equal(new[] { "Group/1", "Group/2" }, DeviceRecords().Keys.Where(k => k.StartsWith("Group/")).OrderBy(k => k));
        }

        [Fact]
        public void TheLocalAccountTakesNewContacts()
        {
            ContactManager manager = Manager;
            Assert.True(manager.Load(null, null).WaitDone());

            Assert.True(((ContactAccount)manager.Accounts.Single(a => a.Name == "Local")).CanAdd);
        }

        [Fact]
        public void ALoadRightAfterALoadReadsTheCopyJustPulled()
        {
            ContactManager manager = Manager;
            Assert.True(manager.Load(null, null).WaitDone());

            Assert.True(manager.Load(null, null).WaitDone());
            Assert.Equal(new[] { "1", "2", "3" }, manager.Contacts.Select(c => ((Contact)c).Key));
        }

        [Fact]
        public void ARemovedNicknameLeavesTheDevice()
        {
            ContactManager manager = Manager;
            Assert.True(manager.Load(MobileResLoadWay.Load, null, null).WaitDone());
            manager.BeginTransaction();
            manager.Contacts.Find(1).NickNames.Add("Countess");
            manager.Contacts.Find(1).Save(null, null);
            Commit(manager);

            Assert.True(manager.Load(MobileResLoadWay.Load, null, null).WaitDone());
            manager.BeginTransaction();
            Contact ada = manager.Contacts.Find(1);
            ((Contact.StringProperty)ada.NickNames.Single()).Delete();
            ada.Save(null, null);
            Commit(manager);

            Assert.Equal(string.Empty, ((NSDictionary)DeviceRecords()["1"]).TryGetString("nickname") ?? string.Empty);
        }

        [Fact]
        public void ARelatedNameOfANewContactIsEditedInPlace()
        {
            ContactManager manager = Manager;
            Assert.True(manager.Load(MobileResLoadWay.Load, null, null).WaitDone());
            manager.BeginTransaction();
            Contact grace = (Contact)manager.Contacts.Add("Grace", null, "Hopper");
            grace.RelatedNames.Add("mother", "Mary");
            grace.Save(null, null);
            Commit(manager);

            manager.BeginTransaction();
            grace.FamilyName = "Murray Hopper";
            ((Contact.NormalProperty)grace.RelatedNames.Single()).Value = "Mary Campbell";
            grace.Save(null, null);
            Commit(manager);

            NSDictionary records = DeviceRecords();
            Assert.Equal(new object[] { "Mary Campbell" }, records.Keys.Where(k => k.StartsWith("23/")).Select(k => ((NSDictionary)records[k])["value"]));
        }

        [Fact]
        public void AnIPhoneLabelReachesTheDeviceAsItsText()
        {
            ContactManager manager = Manager;
            Assert.True(manager.Load(MobileResLoadWay.Load, null, null).WaitDone());
            manager.BeginTransaction();
            Contact ada = manager.Contacts.Find(1);
            // 12: the label id of iPhone.
            ada.PhoneNumbers.Add(12, "+15550177");
            ada.Save(null, null);
            Commit(manager);

            NSDictionary iphone = (NSDictionary)DeviceRecords()["3/1/3"];
            Assert.Equal(new object[] { "other", "iPhone" }, new[] { iphone["type"], iphone["label"] });
        }

        [Fact]
        public void ClearAllEmptiesTheDeviceAndTheLists()
        {
            ContactManager manager = Manager;
            Assert.True(manager.Load(MobileResLoadWay.Load, null, null).WaitDone());
            manager.BeginTransaction();
            IAsyncTask clear = manager.ClearAll(null, null);
            Commit(manager);

            Assert.True(clear.WaitDone());
            Assert.Empty(manager.Contacts);
            Assert.Empty(manager.Groups);
            Assert.Equal(0, DeviceRecords().Count);
        }
    }
}

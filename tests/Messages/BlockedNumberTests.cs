using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The blocked numbers jobs against the sample device (com.apple.cmfsyncagent.plist): list,
    /// add and remove, clear all.
    /// </summary>
    public class BlockedNumberTests
    {
        private static string[] PhoneNumbers(StandInDevice standIn)
        {
            NSDictionary plist = NSDictionary.FromFile(Path.Combine(standIn.Root, "var/mobile/Library/Preferences/com.apple.cmfsyncagent.plist"));
            NSArray entries = plist.TryGetDict("__kCMFBlockListStoreTopLevelKey").TryGetArray("__kCMFBlockListStoreArrayKey", null);
            return entries.Cast<NSDictionary>().Select(e => e.TryGetString("__kCMFItemPhoneNumberNumberKey")).ToArray();
        }

        private static BlockedListManager Load(StandInDevice standIn)
        {
            BlockedListManager blocked = (BlockedListManager)((IOSDevice)standIn.Device).BlockedListManager;
            Assert.True(blocked.BlockedList.Load(null, null).WaitDone());
            return blocked;
        }

        [Fact]
        public void BlockedNumbersList()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                BlockedListManager blocked = Load(standIn);

                Assert.Equal(new[] { "+8613700000007", "+8613700000008" }, blocked.BlockedList.Cast<BlockedCallItem>().Select(b => b.Number));
            }
        }

        [Fact]
        public void AddedAndRemovedNumbersReachThePhone()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                BlockedListManager blocked = Load(standIn);
                blocked.BeginTransaction();
                ((BlockedCallItem)blocked.BlockedList.Add("+8613700000009", "137 0000 0009")).Save(null, null);
                BlockedCallItem first = (BlockedCallItem)blocked.BlockedList.Find(1);
                first.Delete();
                first.Save(null, null);

                Assert.True(blocked.Commit().WaitDone());
                Assert.Equal(new[] { "+8613700000008", "+8613700000009" }, PhoneNumbers(standIn));
            }
        }

        [Fact]
        public void ClearAllEmptiesTheBlockedList()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                BlockedListManager blocked = (BlockedListManager)((IOSDevice)standIn.Device).BlockedListManager;

                Assert.True(blocked.ClearAll(null, null).WaitDone());
                Assert.Empty(blocked.BlockedList);
                Assert.Empty(PhoneNumbers(standIn));
            }
        }

        [Fact]
        public void ANumberAddedAfterTheLoadTakesAnIdOfItsOwn()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                BlockedListManager blocked = Load(standIn);
                IBlockedCallItem added = blocked.BlockedList.Add("+8613700000009", "137 0000 0009");

                Assert.Same(added, blocked.BlockedList.Find(added.Id));
            }
        }
    }
}

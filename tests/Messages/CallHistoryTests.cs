using System;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The call history jobs against the sample device (CallHistory.sql, the Core Data store of
    /// iOS 8 and later): list, add and delete, clear all.
    /// </summary>
    public class CallHistoryTests
    {
        private const string CallHistoryDb = "var/mobile/Library/CallHistoryDB/CallHistory.storedata";

        private static CallManager Load(StandInDevice standIn)
        {
            CallManager calls = (CallManager)((IOSDevice)standIn.Device).CallManager;
            Assert.True(calls.CallLog.Load(null, null).WaitDone());
            return calls;
        }

        [Fact]
        public void CallsListWithTheirKinds()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                CallManager calls = Load(standIn);

                // Newest first; ZORIGINATED marks an outgoing call, ZANSWERED an answered one.
                Assert.Equal(new[] { "10086|Missed|0", "+8613800000002|Incoming|185", "+8613800000001|Outgoing|62" },
                    calls.CallLog.Cast<CallItem>().Select(c => c.Number + "|" + c.CallType + "|" + c.Duration.TotalSeconds));
                Assert.Equal(new DateTime(2019, 7, 28, 9, 46, 40), ((CallItem)calls.CallLog.Find(1)).Time.ToUniversalTime());
            }
        }

        [Fact]
        public void AddedAndDeletedCallsReachThePhone()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                CallManager calls = Load(standIn);
                calls.BeginTransaction();
                ((CallItem)calls.CallLog.Add("+8613800000009", new DateTime(2019, 8, 1, 10, 0, 0, DateTimeKind.Utc), TimeSpan.FromSeconds(30), CallType.Outgoing)).Save(null, null);
                CallItem missed = (CallItem)calls.CallLog.Find(3);
                missed.Delete();
                missed.Save(null, null);

                Assert.True(calls.Commit().WaitDone());
                // The new row takes the next Core Data key (Z_MAX + 1).
                Assert.Equal(new[] { "1|+8613800000001", "2|+8613800000002", "4|+8613800000009|586346400|30|1" },
                    MessagesDevice.Rows(standIn, CallHistoryDb,
                        "select Z_PK, ZADDRESS, case when Z_PK = 4 then cast(ZDATE as integer) || '|' || cast(ZDURATION as integer) || '|' || ZORIGINATED end from ZCALLRECORD order by Z_PK")
                    .Select(r => r.TrimEnd('|')));
                Assert.Equal(new[] { "4" }, MessagesDevice.Rows(standIn, CallHistoryDb, "select Z_MAX from Z_PRIMARYKEY where Z_NAME = 'CallRecord'"));
            }
        }

        [Fact]
        public void ClearAllEmptiesTheCallHistory()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                CallManager calls = (CallManager)((IOSDevice)standIn.Device).CallManager;

                Assert.True(calls.ClearAll(null, null).WaitDone());
                Assert.Empty(calls.CallLog);
                Assert.Equal(new[] { "0" }, MessagesDevice.Rows(standIn, CallHistoryDb, "select count(*) from ZCALLRECORD"));
            }
        }
    }
}

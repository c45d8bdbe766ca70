using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The two layouts of the clock preferences the alarm jobs edit (Base/AlarmClockDB) that the
    /// sample device does not have: the "Alarms" list of com.apple.mobiletimer.plist before iOS 12,
    /// and the alarms a phone keeps as keyed archives in com.apple.mobiletimerd.plist.
    /// </summary>
    public class AlarmPlistTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "alarms-" + Guid.NewGuid().ToString("N"));
        private readonly AlarmClockList list = new AlarmClockList(null);

        public void Dispose()
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>Writes the plist at its backup path and edits its first alarm and a new one as the save task does.</summary>
        private void EditFirstAndAddOne(string fileId, NSDictionary root, Version version)
        {
            string path = Path.Combine(dir, version.Major >= 10 ? fileId.Substring(0, 2) : string.Empty, fileId);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            root.Save(path, NSPropertyListFormat.Binary);
            using (AlarmClockDB db = new AlarmClockDB(dir, version, "Asia/Shanghai", true))
            {
                AlarmClockItem first = new AlarmClockItem(null, db.GetItems().First());
                list.ListAdd(first);
                first.AcceptChanges();
                first.Hour = 6;
                AlarmClockItem added = (AlarmClockItem)list.Add("Nap", 14, 0, AlarmRepeats.Weekend, true, false);
                Assert.Equal(1, db.UpdateItem(first));
                Assert.Equal(1, db.UpdateItem(added));
                db.Commit();
            }
        }

        private static NSDictionary Ref(int index)
        {
            NSDictionary uid = new NSDictionary();
            uid["NS.size"] = index;
            return uid;
        }

        [Fact]
        public void AlarmsBeforeIOS12AreMatchedByIdAndNewOnesCopyTheFirst()
        {
            NSDictionary alarm = new NSDictionary();
            alarm["alarmId"] = "A1";
            alarm["hour"] = 7;
            alarm["minute"] = 30;
            alarm["daySetting"] = 31;
            alarm["allowsSnooze"] = true;
            alarm["title"] = "Work";
            alarm["sound"] = "Radar";
            NSDictionary root = new NSDictionary();
            root["Alarms"] = new NSArray(new object[] { alarm });
            EditFirstAndAddOne("f30d6ef41c65177e0d949cbbefa7e114bb39a212", root, new Version(9, 0));

            using (AlarmClockDB db = new AlarmClockDB(dir, new Version(9, 0), string.Empty, false))
            {
                BaseAlarmClockRecord[] read = db.GetItems().ToArray();
                Assert.Equal(new[] { "Work 6 Weekdays", "Nap 14 Weekend" }, read.Select(r => r.label + " " + r.hour + " " + r.repeats));
                Assert.Equal("A1", read[0].alarmId);
                NSDictionary written = (NSDictionary)NSDictionary.FromFile(db.DBPath).TryGetArray("Alarms", null)[1];
                Assert.Equal("Radar", written["sound"]);
                Assert.NotEqual("A1", written["alarmId"]);
            }
        }

        [Fact]
        public void KeyedArchiveAlarmsAreEditedInPlaceAndCopiedWithANewUuid()
        {
            NSDictionary alarm = new NSDictionary();
            alarm["MTAlarmID"] = Ref(2);
            alarm["MTAlarmTitle"] = Ref(3);
            alarm["MTAlarmHour"] = 7;
            alarm["MTAlarmMinute"] = 30;
            alarm["MTAlarmRepeatSchedule"] = 31;
            alarm["MTAlarmEnabled"] = true;
            alarm["$class"] = Ref(5);
            NSDictionary uuid = new NSDictionary();
            uuid["NS.uuidbytes"] = Enumerable.Repeat((byte)0x11, 16).ToArray();
            uuid["$class"] = Ref(4);
            NSDictionary uuidClass = new NSDictionary();
            uuidClass["$classname"] = "NSUUID";
            NSDictionary alarmClass = new NSDictionary();
            alarmClass["$classname"] = "MTMutableAlarm";
            NSDictionary top = new NSDictionary();
            top["root"] = Ref(1);
            NSDictionary archive = new NSDictionary();
            archive["$archiver"] = "NSKeyedArchiver";
            archive["$version"] = 100000;
            archive["$top"] = top;
            archive["$objects"] = new NSArray(new object[] { "$null", alarm, uuid, "Work", uuidClass, alarmClass });
            NSDictionary holder = new NSDictionary();
            holder["MTAlarms"] = new NSArray(new object[] { NSPropertyList.MakeNSKeyedArchiver(archive) });
            NSDictionary root = new NSDictionary();
            root["MTAlarms"] = holder;
            EditFirstAndAddOne("cc723e4537a6d5120fb720dda7dd18b10f3f4a97", root, new Version(12, 4));

            using (AlarmClockDB db = new AlarmClockDB(dir, new Version(12, 4), string.Empty, false))
            {
                BaseAlarmClockRecord[] read = db.GetItems().ToArray();
                Assert.Equal(new[] { "Work 6", "Nap 14" }, read.Select(r => r.label + " " + r.hour));
                Assert.Equal("11111111-1111-1111-1111-111111111111", read[0].alarmId);
                Assert.Equal(36, read[1].alarmId.Length);
                Assert.NotEqual(read[0].alarmId, read[1].alarmId);
                Assert.Equal(AlarmRepeats.Weekend, read[1].repeats);
            }
        }
    }
}

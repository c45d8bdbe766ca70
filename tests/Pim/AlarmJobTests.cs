using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Alarm writes edit the pulled clock preferences (com.apple.mobiletimerd.plist from iOS 12)
    /// and restore them to the device, which reboots.
    /// </summary>
    public class AlarmJobTests
    {
        private static NSArray AlarmsOnDevice(StandInDevice standIn)
        {
            NSDictionary root = NSDictionary.FromFile(Path.Combine(standIn.Root, "var/mobile/Library/Preferences/com.apple.mobiletimerd.plist"));
            return root.TryGetDict("MTAlarms").TryGetArray("MTAlarms", null);
        }

        [Fact]
        public void AddedEditedAndDeletedAlarmsAreRestoredToTheDevice()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                AlarmClockList alarms = (AlarmClockList)device.AlarmManager.Alarms;
                AlarmClockManager manager = (AlarmClockManager)device.AlarmManager;
                PimJobs.Succeeds(c => alarms.Load(c, null));
                manager.BeginTransaction();
                ((AlarmClockItem)alarms.Single(a => a.Label == "Work")).Hour = 6;
                ((AlarmClockItem)alarms.Single(a => a.Label == "Weekend run")).Delete();
                alarms.Add("Nap", 14, 15, AlarmRepeats.Weekend, true, false);
                alarms.Save(null, null);
                PimJobs.Succeeds(c => manager.Commit(-1, c, null));
                PimJobs.WaitReboot(device);

                PimJobs.Succeeds(c => alarms.Load(c, null));
                Assert.Equal(new[] { "Work 6:30 Weekdays", "Nap 14:15 Weekend" }, alarms.Select(a => a.Label + " " + a.Hour + ":" + a.Minutes + " " + a.Repeats));
                // The new alarm took the layout of the others, with an id of its own.
                NSDictionary nap = (NSDictionary)AlarmsOnDevice(standIn)[1];
                Assert.Equal("Radar", nap["MTAlarmSound"]);
                Assert.NotEqual("5E6F7A8B-0001-4C9D-8E0F-000000000001", nap["MTAlarmID"]);
            }
        }

        [Fact]
        public void ClearAllEmptiesTheAlarmListOfTheDevice()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                PimJobs.Succeeds(c => ((AlarmClockManager)device.AlarmManager).ClearAll(c, null));
                PimJobs.WaitReboot(device);

                Assert.Empty((AlarmClockList)device.AlarmManager.Alarms);
                Assert.Empty(AlarmsOnDevice(standIn));
            }
        }
    }
}

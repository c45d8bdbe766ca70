using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Calendar writes go through mobilesync (com.apple.Calendars): the stand-in keeps what it is
    /// sent in sync/com.apple.Calendars.plist, which the manager reads back through its library way.
    /// </summary>
    public class CalendarJobTests
    {
        private static NSDictionary SyncRecords(StandInDevice standIn)
        {
            return NSDictionary.FromFile(Path.Combine(standIn.Folder, "sync", "com.apple.Calendars.plist"));
        }

        [Fact]
        public void AddedEditedAndDeletedEventsAreCommittedThroughMobileSync()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                CalendarManager manager = (CalendarManager)((IOSDevice)standIn.Device).CalendarManager;
                PimJobs.Succeeds(c => manager.Load(c, null));
                manager.BeginTransaction();
                manager.Events.Single(e => e.Title == "Team meeting").Title = "Team sync";
                ((CalendarEvent)manager.Events.Single(e => e.Title == "Birthday party")).Delete();
                CalendarEvent yoga = (CalendarEvent)manager.Events.Add();
                yoga.CalendarId = 1;
                yoga.Title = "Yoga";
                yoga.StartTime = new DateTime(2019, 8, 1, 18, 0, 0, DateTimeKind.Utc);
                yoga.EndTime = yoga.StartTime.AddHours(1);
                yoga.Repeat = CalendarEventRepeatType.Weekly;
                yoga.Interval = 1;
                // A reminder is sent in seconds before the start.
                yoga.Reminders.Add(900);
                manager.Events.Save(null, null);
                PimJobs.Succeeds(c => manager.Commit(-1, c, null));

                // The new event took the id the device gave it; the edit replaced its record.
                Assert.Equal(3, yoga.Id);
                NSDictionary records = SyncRecords(standIn);
                Assert.False(records.ContainsKey("2/2"));
                Assert.Equal("Team sync", ((NSDictionary)records["2/1"])["summary"]);

                PimJobs.Succeeds(c => manager.Load(MobileResLoadWay.Library, c, null));
                Assert.Equal(new[] { "Team sync", "Yoga" }, manager.Events.Select(e => e.Title).OrderBy(t => t));
                ICalendarEvent loaded = manager.Events.Single(e => e.Title == "Yoga");
                Assert.Equal(CalendarEventRepeatType.Weekly, loaded.Repeat);
                Assert.Equal(new long[] { 15 }, loaded.Reminders.Select(r => r.Minutes));
                // The edited event kept its alarm, not doubled by the save.
                Assert.Equal(new long[] { 15 }, manager.Events.Single(e => e.Title == "Team sync").Reminders.Select(r => r.Minutes));
            }
        }

        [Fact]
        public void ClearAllRemovesEveryCalendarRecordOfTheDevice()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                CalendarManager manager = (CalendarManager)((IOSDevice)standIn.Device).CalendarManager;
                PimJobs.Succeeds(c => manager.ClearAll(c, null));

                Assert.Empty(manager.Events);
                Assert.Equal(0, SyncRecords(standIn).Count);
            }
        }
    }
}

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
    /// sent in sync/com.apple.Calendars.plist and in Calendar.sqlitedb, which the default load reads.
    /// </summary>
    public class CalendarJobTests
    {
        private static NSDictionary SyncRecords(StandInDevice standIn)
        {
            return NSDictionary.FromFile(Path.Combine(standIn.Folder, "sync", "com.apple.Calendars.plist"));
        }

        /// <summary>
        /// Loads the device's calendars, adds the event Yoga and makes the other changes, commits them
        /// and loads again with the default load (from freshly pulled databases); gives Yoga.
        /// </summary>
        private static CalendarEvent CommitYoga(StandInDevice standIn, CalendarManager manager, Action<CalendarEvent> change)
        {
            PimJobs.Succeeds(c => manager.Load(c, null));
            manager.BeginTransaction();
            CalendarEvent yoga = (CalendarEvent)manager.Events.Add();
            yoga.CalendarId = 1;
            yoga.Title = "Yoga";
            yoga.StartTime = new DateTime(2019, 8, 1, 18, 0, 0, DateTimeKind.Utc);
            yoga.EndTime = yoga.StartTime.AddHours(1);
            change(yoga);
            manager.Events.Save(null, null);
            PimJobs.Succeeds(c => manager.Commit(-1, c, null));
            PimJobs.ForgetPulledDatabases((IOSDevice)standIn.Device);
            PimJobs.Succeeds(c => manager.Load(c, null));
            return yoga;
        }

        [Fact]
        public void AddedEditedAndDeletedEventsAreCommittedThroughMobileSync()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                CalendarManager manager = (CalendarManager)((IOSDevice)standIn.Device).CalendarManager;
                CalendarEvent yoga = CommitYoga(standIn, manager, added =>
                {
                    manager.Events.Single(e => e.Title == "Team meeting").Title = "Team sync";
                    ((CalendarEvent)manager.Events.Single(e => e.Title == "Birthday party")).Delete();
                    added.Repeat = CalendarEventRepeatType.Weekly;
                    added.Interval = 1;
                });

                // The new event took the device's next free id (the reminders hold 3 and 4); the edit
                // replaced its record.
                Assert.Equal(5, yoga.Id);
                NSDictionary records = SyncRecords(standIn);
                Assert.False(records.ContainsKey("2/2"));
                Assert.Equal("Team sync", ((NSDictionary)records["2/1"])["summary"]);
                Assert.Equal(new[] { "Team sync", "Yoga" }, manager.Events.Select(e => e.Title).OrderBy(t => t));
                Assert.Equal(CalendarEventRepeatType.Weekly, manager.Events.Single(e => e.Title == "Yoga").Repeat);
                // The edited event kept its alarm, not doubled by the save.
                Assert.Equal(new long[] { 15 }, manager.Events.Single(e => e.Title == "Team sync").Reminders.Select(r => r.Minutes));
            }
        }

        [Fact]
        public void ANewAlarmBelongsToItsEvent()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                CalendarManager manager = (CalendarManager)((IOSDevice)standIn.Device).CalendarManager;
                // A reminder is sent in seconds before the start.
                CommitYoga(standIn, manager, yoga => yoga.Reminders.Add(900));

                Assert.Equal(new long[] { 15 }, manager.Events.Single(e => e.Title == "Yoga").Reminders.Select(r => r.Minutes));
            }
        }

        [Fact]
        public void AnAllDayEventEndsOnItsLastDay()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                CalendarManager manager = (CalendarManager)((IOSDevice)standIn.Device).CalendarManager;
                CommitYoga(standIn, manager, yoga =>
                {
                    yoga.AllDay = true;
                    yoga.StartTime = new DateTime(2019, 8, 1);
                    yoga.EndTime = new DateTime(2019, 8, 2);
                });

                Assert.Equal(new DateTime(2019, 8, 1, 23, 59, 59), ((NSDictionary)SyncRecords(standIn)["2/5"])["end date"]);
            }
        }

        [Fact]
        public void AnEndlessRepeatOfAVeryLongEventStopsTenYearsAfterItsStart()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                CalendarManager manager = (CalendarManager)((IOSDevice)standIn.Device).CalendarManager;
                CommitYoga(standIn, manager, yoga =>
                {
                    yoga.EndTime = yoga.StartTime.AddYears(11);
                    yoga.Repeat = CalendarEventRepeatType.Weekly;
                });

                Assert.Equal(new DateTime(2029, 8, 1, 18, 0, 0), ((NSDictionary)SyncRecords(standIn)["4/2"])["until"]);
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

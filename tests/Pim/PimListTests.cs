using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The list jobs of the pim managers on the sample device: each pulls its database (or plist)
    /// by a backup, or its records through mobilesync, and fills the manager's lists.
    /// </summary>
    public class PimListTests : IClassFixture<StandInDevice>
    {
        private readonly IOSDevice device;

        public PimListTests(StandInDevice standIn)
        {
            device = (IOSDevice)standIn.Device;
        }

        [Fact]
        public void CalendarsAndEventsAreListedWithTheRecurrenceAndAlarmOfAnEvent()
        {
            CalendarManager manager = (CalendarManager)device.CalendarManager;
            PimJobs.Succeeds(c => manager.Load(c, null));

            Assert.Contains(manager.Calendars, c => c.Title == "Work" && c.Id == 2);
            CalendarEvent meeting = (CalendarEvent)manager.Events.Single(e => e.Title == "Team meeting");
            Assert.Equal(2, meeting.CalendarId);
            Assert.Equal("Room 101", meeting.Place);
            Assert.Equal(CalendarEventRepeatType.Weekly, meeting.Repeat);
            Assert.Equal(new long[] { 15 }, meeting.Reminders.Select(r => r.Minutes));
            Assert.True(manager.Events.Single(e => e.Title == "Birthday party").AllDay);
        }

        [Fact]
        public void RemindersAreListedWithTheirList()
        {
            ReminderManager manager = (ReminderManager)device.ReminderManager;
            PimJobs.Succeeds(c => manager.Reminders.Load(c, null));

            Assert.Equal(new[] { "Buy milk", "Call the plumber" }, manager.Reminders.Select(r => r.Title).OrderBy(t => t));
            Assert.All(manager.Reminders, r => Assert.Equal("Reminders", r.List));
            Assert.Equal(1, manager.Reminders.Single(r => r.Title == "Call the plumber").Priority);
        }

        [Fact]
        public void AlarmsAreListedFromTheClockPreferences()
        {
            AlarmClockList alarms = (AlarmClockList)device.AlarmManager.Alarms;
            PimJobs.Succeeds(c => alarms.Load(c, null));

            Assert.Equal(new[] { "Work 7:30 Weekdays True", "Weekend run 9:0 Weekend False" },
                alarms.Select(a => a.Label + " " + a.Hour + ":" + a.Minutes + " " + a.Repeats + " " + a.Enabled));
        }

        [Fact]
        public void NotesAreListedInTheirFoldersWithTextAndAttachments()
        {
            NotesManager manager = (NotesManager)device.NotesManager;
            PimJobs.Succeeds(c => manager.Load(c, null));

            NoteFolder folder = manager.Folders.Find("Notes");
            Assert.Equal(manager.Folders.Find("On My iPhone").Id, folder.ParentId);
            NoteItem shopping = (NoteItem)folder.Items.Single(n => n.Title == "Shopping");
            Assert.Equal("Shopping\nMilk, bread", shopping.Content);
            NoteAttachment list = (NoteAttachment)shopping.Attachments.Single();
            Assert.Equal("Media/D4E5F6A7-0005-4B8C-9D0E-000000000005/list.txt", list.Path);
            // The attachment's file came with the pull.
            Assert.Equal(93, new FileInfo(list.LocalPath).Length);
        }

        [Fact]
        public void BookmarksAreListedAsATreeOfFolders()
        {
            BookmarkManager manager = (BookmarkManager)device.BrowserMarkManager;
            PimJobs.Succeeds(c => manager.Bookmarks.Load(c, null));

            Bookmark reading = (Bookmark)manager.Bookmarks.Single(b => b.Title == "Reading");
            Assert.Equal(BookmarkType.BookmarkDir, reading.Type);
            Bookmark sqlite = (Bookmark)manager.Bookmarks.Single(b => b.Title == "SQLite");
            Assert.Equal(reading.Id, sqlite.ParentId);
            Assert.Equal(reading.SyncId, sqlite.ParentSyncId);
            Assert.Equal("https://www.sqlite.org/", sqlite.Url);
        }

        [Fact]
        public void HistoryIsListedWithTheLastVisits()
        {
            BrowserHistoryManager manager = (BrowserHistoryManager)device.BrowserHistoryManager;
            PimJobs.Succeeds(c => manager.Load(c, null));

            Assert.Equal(new[] { "https://example.com/", "https://www.sqlite.org/docs.html" }, manager.Histories.Select(h => h.Url).OrderBy(u => u));
            Assert.Equal(new DateTime(2019, 7, 29), manager.Histories.Single(h => h.Url == "https://example.com/").VisitTime.ToUniversalTime().Date);
        }
    }
}

using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Reminder writes edit the pulled Calendar.sqlitedb (reminders are rows of CalendarItem beside
    /// the events) and restore it to the device, which reboots.
    /// </summary>
    public class ReminderJobTests
    {
        private static long CountOnDevice(StandInDevice standIn, int entityType)
        {
            using (SQLiteConnection db = new SQLiteConnection("Data Source=" + Path.Combine(standIn.Root, "var/mobile/Library/Calendar/Calendar.sqlitedb")))
            {
                db.Open();
                using (SQLiteCommand command = new SQLiteCommand("SELECT count(*) FROM CalendarItem WHERE entity_type = @type", db))
                {
                    command.Parameters.AddWithValue("@type", entityType);
                    return (long)command.ExecuteScalar();
                }
            }
        }

        [Fact]
        public void AddedEditedAndDeletedRemindersAreRestoredToTheDevice()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                ReminderManager manager = (ReminderManager)device.ReminderManager;
                PimJobs.Succeeds(c => manager.Reminders.Load(c, null));
                manager.BeginTransaction();
                manager.Reminders.Single(r => r.Title == "Buy milk").Title = "Buy oat milk";
                ((Reminder)manager.Reminders.Single(r => r.Title == "Call the plumber")).Delete();
                Reminder gym = (Reminder)manager.Reminders.Add("Gym", new DateTime(2019, 8, 2, 7, 0, 0));
                gym.List = "Reminders";
                gym.Repeat = 2;
                manager.Reminders.Save(null, null);
                PimJobs.Succeeds(c => manager.Commit(-1, c, null));
                PimJobs.WaitReboot(device);

                PimJobs.Succeeds(c => manager.Reminders.Load(c, null));
                Assert.Equal(new[] { "Buy oat milk", "Gym" }, manager.Reminders.Select(r => r.Title).OrderBy(t => t));
                IReminder loaded = manager.Reminders.Single(r => r.Title == "Gym");
                Assert.Equal("Reminders", loaded.List);
                Assert.Equal(2, loaded.Repeat);
            }
        }

        [Fact]
        public void ClearAllRemovesTheRemindersAndKeepsTheEvents()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                ReminderManager manager = (ReminderManager)device.ReminderManager;
                PimJobs.Succeeds(c => manager.ClearAll(c, null));
                PimJobs.WaitReboot(device);

                Assert.Empty(manager.Reminders);
                Assert.Equal(0, CountOnDevice(standIn, 3));
                Assert.Equal(2, CountOnDevice(standIn, 2));
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// History writes edit the pulled History.db of Safari's container and restore it to the
    /// device, which reboots.
    /// </summary>
    public class HistoryJobTests
    {
        [Fact]
        public void AddedEditedAndDeletedVisitsAreRestoredToTheDevice()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                BrowserHistoryManager manager = (BrowserHistoryManager)device.BrowserHistoryManager;
                PimJobs.Succeeds(c => manager.Load(c, null));
                manager.BeginTransaction();
                ((BrowserHistory)manager.Histories.Single(h => h.Url == "https://example.com/")).Delete();
                manager.Histories.Single(h => h.Url == "https://www.sqlite.org/docs.html").Title = "SQLite docs";
                manager.Histories.Add("Mono", "https://www.mono-project.com/", new DateTime(2019, 8, 1, 12, 0, 0, DateTimeKind.Utc));
                manager.Histories.Save(null, null);
                PimJobs.Succeeds(c => manager.Commit(-1, c, null));
                PimJobs.WaitReboot(device);

                PimJobs.Succeeds(c => manager.Load(c, null));
                Assert.Equal(new[] { "Mono", "SQLite docs" }, manager.Histories.Select(h => h.Title).OrderBy(t => t));
                Assert.Equal(new DateTime(2019, 8, 1, 12, 0, 0), manager.Histories.Single(h => h.Title == "Mono").VisitTime.ToUniversalTime());
            }
        }

        [Fact]
        public void AnIOS6DeviceLoadsTheHistoryOfItsHomeFolder()
        {
            using (StandInDevice standIn = new StandInDevice(folder =>
            {
                // Below iOS 7, History.plist is in the home folder.
                StandInDevice.SetProductVersion(folder, "6.1.3");
                string safari = Path.Combine(folder, "fs", "var", "mobile", "Library", "Safari");
                Directory.CreateDirectory(safari);
                File.WriteAllText(Path.Combine(safari, "History.plist"), "<plist version=\"1.0\"><dict><key>WebHistoryDates</key><array><dict>" +
                    "<key></key><string>https://www.mono-project.com/</string><key>title</key><string>Mono</string></dict></array></dict></plist>");
            }))
            {
                BrowserHistoryManager manager = (BrowserHistoryManager)((IOSDevice)standIn.Device).BrowserHistoryManager;
                PimJobs.Succeeds(c => manager.Load(c, null));
                Assert.Equal(new[] { "Mono" }, manager.Histories.Select(h => h.Title));
            }
        }

        [Fact]
        public void ClearAllEmptiesTheHistoryOfTheDevice()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                BrowserHistoryManager manager = (BrowserHistoryManager)device.BrowserHistoryManager;
                PimJobs.Succeeds(c => manager.ClearAll(c, null));
                PimJobs.WaitReboot(device);

                PimJobs.Succeeds(c => manager.Load(c, null));
                Assert.Empty(manager.Histories);
            }
        }
    }
}

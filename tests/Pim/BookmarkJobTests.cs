using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Bookmark writes that touch Safari's preset folders (the sample's BookmarksBar) edit the
    /// pulled Bookmarks.db and restore it to the device, which reboots.
    /// </summary>
    public class BookmarkJobTests
    {
        private static string ParentTitleOnDevice(StandInDevice standIn, string title)
        {
            using (SQLiteConnection db = new SQLiteConnection("Data Source=" + Path.Combine(standIn.Root, "var/mobile/Library/Safari/Bookmarks.db")))
            {
                db.Open();
                using (SQLiteCommand command = new SQLiteCommand("SELECT p.title FROM bookmarks b JOIN bookmarks p ON p.id = b.parent WHERE b.title = @title", db))
                {
                    command.Parameters.AddWithValue("@title", title);
                    return (string)command.ExecuteScalar();
                }
            }
        }

        [Fact]
        public void AFolderWithABookmarkAnEditAndADeleteAreRestoredToTheDevice()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                BookmarkManager manager = (BookmarkManager)device.BrowserMarkManager;
                PimJobs.Succeeds(c => manager.Bookmarks.Load(c, null));
                manager.BeginTransaction();
                IBookmark news = manager.Bookmarks.Add("News", null, 0, BookmarkType.BookmarkDir);
                manager.Bookmarks.Add("BBC", "https://www.bbc.com/", news.Id, BookmarkType.Bookmark);
                manager.Bookmarks.Single(b => b.Title == "Example").Title = "Example site";
                ((Bookmark)manager.Bookmarks.Single(b => b.Title == "SQLite")).Delete();
                manager.Bookmarks.Save(null, null);
                PimJobs.Succeeds(c => manager.Commit(-1, c, null));
                PimJobs.WaitReboot(device);

                Assert.Equal("News", ParentTitleOnDevice(standIn, "BBC"));
                PimJobs.Succeeds(c => manager.Bookmarks.Load(c, null));
                Assert.Equal(new[] { "Apple", "BBC", "BookmarksBar", "Example site", "News", "Reading" }, manager.Bookmarks.Select(b => b.Title).OrderBy(t => t));
                IBookmark bbc = manager.Bookmarks.Single(b => b.Title == "BBC");
                Assert.Equal(manager.Bookmarks.Single(b => b.Title == "News").Id, bbc.ParentId);
            }
        }

        [Fact]
        public void ClearAllKeepsOnlyThePresetFolders()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                BookmarkManager manager = (BookmarkManager)device.BrowserMarkManager;
                PimJobs.Succeeds(c => manager.ClearAll(c, null));
                PimJobs.WaitReboot(device);

                PimJobs.Succeeds(c => manager.Bookmarks.Load(c, null));
                Assert.Equal(new[] { "BookmarksBar" }, manager.Bookmarks.Select(b => b.Title));
            }
        }
    }
}

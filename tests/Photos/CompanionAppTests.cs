using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The photo jobs that go through the helper app on the phone (port 27015, its container over
    /// house_arrest): similar photos, deleting and importing camera-roll photos.
    /// </summary>
    public class CompanionAppTests : IDisposable
    {
        private const string HelperApp = "com.syromex.mobilegoforios";
        private const string Container = "/private/var/mobile/Containers/Data/Application/5E6F7A8B-9C0D-4E1F-8A2B-3C4D5E6F7A01";

        private StandInDevice standIn;
        private PhotoManager manager;

        public void Dispose()
        {
            if (standIn != null)
            {
                standIn.Dispose();
            }
        }

        /// <summary>
        /// A fresh sample device, with the helper app installed (its profile in its container)
        /// when asked, and its photo library loaded.
        /// </summary>
        private void Start(bool withHelperApp)
        {
            standIn = new StandInDevice();
            if (withHelperApp)
            {
                string sync = Path.Combine(standIn.Root, Container.Substring("/private/".Length), "Documents/PhotoSync");
                Directory.CreateDirectory(sync);
                File.WriteAllText(Path.Combine(sync, "appProfiles.plist"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>Profiles</key><true/></dict></plist>");
                string apps = Path.Combine(standIn.Folder, "apps.plist");
                File.WriteAllText(apps, File.ReadAllText(apps).Replace("</array>", "<dict><key>CFBundleIdentifier</key><string>" + HelperApp
                    + "</string><key>CFBundleName</key><string>Helper</string><key>ApplicationType</key><string>User</string><key>Container</key><string>"
                    + Container + "</string></dict></array>"));
            }
            manager = ((IOSDevice)standIn.Device).PhotoManager;
            Assert.True(manager.Load(null, null).WaitDone());
        }

        private string[] FileNames(PhotoFolder folder)
        {
            return folder.Items.Cast<Photo>().Select(p => p.FileName).ToArray();
        }

        private PhotoFolder RecentlyDeleted
        {
            get { return manager.Folders.Cast<PhotoFolder>().Single(f => f.Category == MediaFolderCategory.RecentlyDeleted); }
        }

        [Fact]
        public void SimilarPhotosFillTheSimilarFolderByGroup()
        {
            Start(true);
            IAsyncTask search = manager.GetSimilarPhotoSearchTask(new PhotoParam(DateTime.MinValue, DateTime.MinValue), null, null);
            search.Start();

            Assert.True(search.WaitDone());
            // IMG_0002 and IMG_0006 hold the same picture: one group. The photos stay those of the
            // camera roll, unchanged.
            Photo[] similar = manager.Folders.SimilarFolder.Items.Cast<Photo>().ToArray();
            Assert.Equal(new[] { "IMG_0002.PNG", "IMG_0006.PNG" }, similar.Select(p => p.FileName));
            Assert.All(similar, p => Assert.Equal(0, p.SimilarID));
            Assert.All(similar, p => Assert.Same(manager.Folders.CameraFolder, p.Folder));
            Assert.All(similar, p => Assert.Equal(DataItemState.Unchanged, p.ItemState));
            Assert.Empty(manager.Folders.CameraFolder.Items.GetChanges());
        }

        [Fact]
        public void WithoutTheHelperAppTheSearchWaitsForItUntilCancelled()
        {
            Start(false);
            IAsyncTask search = manager.GetSimilarPhotoSearchTask(new PhotoParam(DateTime.MinValue, DateTime.MinValue), null, null);
            search.Start();

            Assert.False(((AsyncTask)search).WaitDone(1000));
            search.Cancel();
            Assert.False(search.WaitDone());
            Assert.Equal(TaskCompletedStatus.Cancel, ((AsyncTask)search).CompletedStatus);
            Assert.Empty(manager.Folders.SimilarFolder.Items);
        }

        [Fact]
        public void SaveDeletesACameraPhotoThroughTheAppIntoRecentlyDeleted()
        {
            Start(true);
            manager.Folders.CameraFolder.Items.Find("A0B1C2D3-0006-4E5F-8A9B-000000000006").Delete();

            Assert.True(manager.Save(null, null).WaitDone());

            Assert.True(manager.Load(null, null).WaitDone());
            Assert.Equal(new[] { "IMG_0001.TXT", "IMG_0002.PNG", "IMG_0005.HEIC" }, FileNames(manager.Folders.CameraFolder));
            Assert.Equal(new[] { "IMG_0006.PNG", "IMG_0003.PNG" }, FileNames(RecentlyDeleted));
        }

        [Fact]
        public void APhotoPutInTheCameraRollIsImportedByTheApp()
        {
            Start(true);
            string source = Path.Combine(standIn.Folder, "Cam.png");
            using (Bitmap bitmap = new Bitmap(12, 8))
            {
                bitmap.Save(source, ImageFormat.Png);
            }

            manager.BeginTransaction();
            Photo photo = (Photo)manager.Folders.CameraFolder.Items.Add("Cam.png");
            IAsyncTask put = photo.Put(new FileProvider(source), null, null);
            Assert.True(manager.Commit().WaitDone());
            Assert.True(put.WaitDone());

            string imported = Path.Combine(standIn.Root, "var/mobile/Media/DCIM/100APPLE/IMG_0004.PNG");
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(imported));
            Assert.True(manager.Load(null, null).WaitDone());
            Assert.Equal(new[] { "IMG_0001.TXT", "IMG_0002.PNG", "IMG_0005.HEIC", "IMG_0006.PNG", "IMG_0004.PNG" }, FileNames(manager.Folders.CameraFolder));
        }
    }
}

using System;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Base.Photos;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The jobs that change the photo library through the photo sync (ATC): import, albums,
    /// delete, ClearAll. Each runs on a fresh sample device and checks what a reload shows.
    /// </summary>
    public class PhotoSyncTests : IDisposable
    {
        private const string SyncedPhoto = "A0B1C2D3-0004-4E5F-8A9B-000000000004";
        private const string Selfie = "A0B1C2D3-0002-4E5F-8A9B-000000000002";

        private readonly StandInDevice standIn = new StandInDevice();
        private readonly PhotoManager manager;

        public PhotoSyncTests()
        {
            // The device syncs nothing while its media library is missing (AutoRepairDB); the
            // sample device has none yet.
            string itunes = Path.Combine(standIn.Root, "var/mobile/Media/iTunes_Control/iTunes");
            Directory.CreateDirectory(itunes);
            foreach (string name in new[] { "MediaLibrary.sqlitedb", "iTunesPrefs" })
            {
                if (!File.Exists(Path.Combine(itunes, name)))
                {
                    File.WriteAllText(Path.Combine(itunes, name), name);
                }
            }
            manager = ((IOSDevice)standIn.Device).PhotoManager;
            Assert.True(manager.Load(null, null).WaitDone());
        }

        public void Dispose()
        {
            standIn.Dispose();
        }

        private string MediaFile(string path)
        {
            return Path.Combine(standIn.Root, "var/mobile/Media", path);
        }

        private FavoriteFolder Album(string title)
        {
            return manager.Favorites.Cast<FavoriteFolder>().SingleOrDefault(f => f.Title == title);
        }

        private static string[] MediaIds(FavoriteFolder album)
        {
            return album.Items.Cast<FavoriteItem>().Select(i => i.MediaId).ToArray();
        }

        private void Reload()
        {
            Assert.True(manager.Load(null, null).WaitDone());
        }

        [Fact]
        public void ImportedPhotoIsSyncedIntoTheLibrary()
        {
            string source = Path.Combine(standIn.Folder, "Sunset.png");
            using (Bitmap bitmap = new Bitmap(20, 10))
            {
                bitmap.Save(source, ImageFormat.Png);
            }

            manager.BeginTransaction();
            Photo photo = (Photo)manager.Folders.LibraryFolder.Items.Add("Sunset.png");
            photo.Put(new FileProvider(source), null, null);
            Assert.True(manager.Commit().WaitDone());

            // The device took it in as a synced photo, and the photo now has the device's record.
            Assert.Equal("PhotoData/Sync/100SYNCD/IMG_0001.PNG", photo.Path);
            Assert.Equal(DataItemState.Unchanged, photo.ItemState);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(MediaFile(photo.Path)));
            string uid = photo.UID;
            Reload();
            Assert.Equal(new[] { SyncedPhoto, uid }, manager.Folders.LibraryFolder.Items.Select(p => p.Id));
        }

        [Fact]
        public void AnImportIsSyncedWholeWhenTheDeviceAsksForTwoCopiedFormats()
        {
            // Two separate-file formats without a size: off Windows each gets the picture as it is,
            // one block after the other, and the trailer indexes both.
            string lockdown = Path.Combine(standIn.Folder, "lockdown.plist");
            File.WriteAllText(lockdown, File.ReadAllText(lockdown).Replace("<key>com.apple.mobile.iTunes</key>\n\t<dict>",
                "<key>com.apple.mobile.iTunes</key>\n\t<dict><key>ImageSpecifications</key><array>"
                + "<dict><key>FormatId</key><integer>4040</integer><key>SeparateFile</key><true/></dict>"
                + "<dict><key>FormatId</key><integer>4035</integer><key>SeparateFile</key><true/></dict></array>"));
            string source = Path.Combine(standIn.Folder, "Sunset.png");
            using (Bitmap bitmap = new Bitmap(20, 10))
            {
                bitmap.Save(source, ImageFormat.Png);
            }

            manager.BeginTransaction();
            Photo photo = (Photo)manager.Folders.LibraryFolder.Items.Add("Sunset.png");
            photo.Put(new FileProvider(source), null, null);
            Assert.True(manager.Commit().WaitDone());

            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(MediaFile(photo.Path)));
        }

        [Fact]
        public void AnEmptySourceIsNotImported()
        {
            string source = Path.Combine(standIn.Folder, "Empty.png");
            File.WriteAllBytes(source, new byte[0]);

            manager.BeginTransaction();
            Photo photo = (Photo)manager.Folders.LibraryFolder.Items.Add("Empty.png");
            IAsyncTask put = photo.Put(new FileProvider(source), null, null);
            manager.Commit().WaitDone();

            Assert.False(put.WaitDone());
            Assert.Equal("Zero file", ((AsyncTask)put).ErrorText);
            // The photo stays to be added; the device got nothing.
            Assert.Equal(DataItemState.Added, photo.ItemState);
            Assert.Equal(new[] { "IMG_0004.PNG" }, Directory.GetFiles(MediaFile("PhotoData/Sync/100SYNCD")).Select(Path.GetFileName));
        }

        [Fact]
        public void SaveCreatesAndDeletesAlbumsSyncedFromTheComputer()
        {
            Album("Beach").Delete();
            FavoriteFolder holiday = new FavoriteFolder(manager, new FavoriteFolder.FolderRecord
            {
                uid = manager.CreateNewPhotoUID(),
                title = "Holiday",
                category = MediaFolderCategory.PhotoLibrary,
                subClass = FavoriteSubClass.Albums,
                albumType = AlbumType.Virtual
            });
            manager.Favorites.Add(holiday);
            foreach (string mediaId in new[] { SyncedPhoto, Selfie })
            {
                holiday.Items.Add(new FavoriteItem(holiday, new FavoriteItem.ItemRecord { id = manager.CreateNewPhotoUID(), mediaId = mediaId }));
            }

            Assert.True(manager.Save(null, null).WaitDone());

            Assert.Equal(DataItemState.Unchanged, holiday.ItemState);
            Reload();
            Assert.Null(Album("Beach"));
            Assert.Equal(new[] { SyncedPhoto, Selfie }, MediaIds(Album("Holiday")));
            // The device's own album is not the sync's.
            Assert.Equal(2, Album("Trips").Items.Count);
        }

        [Fact]
        public void SaveDeletesALibraryPhotoWithItsFileAndFromItsAlbums()
        {
            manager.Folders.LibraryFolder.Items.Find(SyncedPhoto).Delete();

            Assert.True(manager.Save(null, null).WaitDone());

            Assert.False(File.Exists(MediaFile("PhotoData/Sync/100SYNCD/IMG_0004.PNG")));
            Reload();
            Assert.Empty(manager.Folders.LibraryFolder.Items);
            Assert.Empty(Album("Beach").Items);
            Assert.Equal(5, manager.PhotoCount);
        }

        [Fact]
        public void GetOfALivePhotoClipLoadedFromTheBackupExportsTheClipsBackupFile()
        {
            using (SQLiteConnection db = new SQLiteConnection("Data Source=" + MediaFile("PhotoData/Photos.sqlite")))
            {
                db.Open();
                new SQLiteCommand("UPDATE ZGENERICASSET SET ZKINDSUBTYPE = 2 WHERE ZFILENAME = 'IMG_0002.PNG'", db).ExecuteNonQuery();
            }
            Assert.True(manager.Load(MobileResLoadWay.Backup, null, null).WaitDone());
            Photo live = manager.Folders.CameraFolder.Items.Cast<Photo>().Single(p => p.FileName == "IMG_0002.PNG");
            Assert.True(live.IsLivePhoto);
            foreach (string path in new[] { live.Path, live.LivePhotoPath })
            {
                string backupFile = ((IOSDevice)standIn.Device).BackupInfo.GetBackupFilePath(BackupService.GetBackupFileId("CameraRollDomain", "Media/" + path));
                Directory.CreateDirectory(Path.GetDirectoryName(backupFile));
                File.WriteAllText(backupFile, "backup of " + path);
            }

            string target = Path.Combine(standIn.Folder, "IMG_0002.MOV");
            int completions = 0;
            Assert.True(live.Get(new MutableFileInfo(target), IOSPhotoFileType.PhotoMovie, delegate { completions++; }, null).WaitDone());
            Assert.Equal("backup of DCIM/100APPLE/IMG_0002.MOV", File.ReadAllText(target));
            Assert.Equal(1, completions);
        }

        [Fact]
        public void TwoSavesInsideATransactionBothEndWithItsCommit()
        {
            Album("Beach").Delete();
            manager.BeginTransaction();
            IAsyncTask2 first = (IAsyncTask2)manager.Save(null, null);
            IAsyncTask2 second = (IAsyncTask2)manager.Save(null, null);
            Assert.True(manager.Commit().WaitDone());

            Assert.True(first.WaitDone(20000));
            Assert.True(second.WaitDone(20000));
            Reload();
            Assert.Null(Album("Beach"));
        }

        [Fact]
        public void ClearAllEmptiesWhatTheComputerSyncedAndKeepsTheCameraRoll()
        {
            Assert.True(manager.ClearAll(null, null).WaitDone());

            Reload();
            Assert.Empty(manager.Folders.LibraryFolder.Items);
            Assert.Null(Album("Beach"));
            Assert.Equal(4, manager.Folders.CameraFolder.Items.Count);
            Assert.NotNull(Album("Trips"));
        }
    }
}

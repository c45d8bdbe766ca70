using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Base.Photos;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The sample device's photo library, loaded once through PhotoManager.Load: the jobs that only
    /// read it (list, export, thumbnails).
    /// </summary>
    public class PhotoLibraryTests : IClassFixture<PhotoLibraryTests.LoadedLibrary>
    {
        public sealed class LoadedLibrary : IDisposable
        {
            public readonly StandInDevice StandIn = new StandInDevice();
            internal readonly PhotoManager Manager;
            public readonly bool Loaded;

            public LoadedLibrary()
            {
                Manager = ((IOSDevice)StandIn.Device).PhotoManager;
                Loaded = Manager.Load(null, null).WaitDone();
            }

            public void Dispose()
            {
                StandIn.Dispose();
            }
        }

        private readonly LoadedLibrary library;
        private readonly string outDir = Path.Combine(Path.GetTempPath(), "photos-" + Guid.NewGuid().ToString("N"));

        public PhotoLibraryTests(LoadedLibrary library)
        {
            this.library = library;
            Directory.CreateDirectory(outDir);
        }

        private PhotoManager Manager
        {
            get { return library.Manager; }
        }

        private Photo PhotoNamed(string fileName)
        {
            return Manager.Folders.SelectMany(f => ((PhotoFolder)f).Items.Cast<Photo>()).Single(p => p.FileName == fileName);
        }

        private string DeviceFile(string mediaPath)
        {
            return Path.Combine(library.StandIn.Root, "var/mobile/Media", mediaPath);
        }

        /// <summary>
        /// The colour stubs/sample/photos.py draws a thumbnail block in (from the photo's path),
        /// as the RGB555 block keeps it (5 bits a channel).
        /// </summary>
        private static Color BlockColour(string mediaPath)
        {
            byte[] hash;
            using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
            {
                hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(mediaPath));
            }
            return Color.FromArgb(255, hash[0] & 0xF8, hash[1] & 0xF8, hash[2] & 0xF8);
        }

        [Fact]
        public void LoadListsAlbumsFavouritesAndCounts()
        {
            Assert.True(library.Loaded);
            PhotoFolderList folders = Manager.Folders;
            Assert.Equal(new[] { "IMG_0001.TXT", "IMG_0002.PNG", "IMG_0005.HEIC", "IMG_0006.PNG" }, folders.CameraFolder.Items.Select(p => p.FileName));
            Assert.Equal("IMG_0004.PNG", folders.LibraryFolder.Items.Single().FileName);
            Assert.Equal("IMG_0003.PNG", folders.Single(f => f.Category == MediaFolderCategory.RecentlyDeleted).Items.Single().FileName);
            Assert.Empty(folders.SimilarFolder.Items);
            Assert.Equal(6, Manager.PhotoCount);
            Assert.Equal(1, Manager.LibraryPhotoCount);

            // Smart albums and the device's own album are only shown; the album synced from the
            // computer is the one the sync sends back, deletes and edits.
            FavoriteFolder[] favourites = Manager.Favorites.Cast<FavoriteFolder>().ToArray();
            Assert.Equal(new[] { "A0B1C2D3-0001-4E5F-8A9B-000000000001" }, favourites.Single(f => f.SubClass == FavoriteSubClass.Favorites).Items.Cast<FavoriteItem>().Select(i => i.MediaId));
            Assert.Equal("Ada Lovelace", favourites.Single(f => f.SubClass == FavoriteSubClass.People).Title);
            Assert.Equal(2, favourites.Single(f => f.Title == "Trips").Items.Count);
            Assert.Equal(FavoriteAttributes.Visible, favourites.Single(f => f.Title == "Trips").Attributes);
            FavoriteFolder beach = favourites.Single(f => f.Title == "Beach");
            Assert.Equal(FavoriteAttributes.Visible | FavoriteAttributes.Users | FavoriteAttributes.Removeable | FavoriteAttributes.FolderEditable, beach.Attributes);
            Assert.Same(folders.LibraryFolder, beach.Items.Cast<FavoriteItem>().Single().Folder);
        }

        [Fact]
        public void GetExportsTheOriginalAndAJpegOfAHeifPhoto()
        {
            Photo heic = PhotoNamed("IMG_0005.HEIC");
            Assert.True(heic.IsHeifPhoto);
            int completions = 0;
            Assert.True(heic.Get(new MutableDirectoryInfo(outDir), delegate { completions++; }, null).WaitDone());
            Assert.Equal(1, completions);

            Assert.Equal(File.ReadAllBytes(DeviceFile("DCIM/101APPLE/IMG_0005.HEIC")), File.ReadAllBytes(Path.Combine(outDir, "IMG_0005.HEIC")));
            using (Image jpeg = Image.FromFile(Path.Combine(outDir, "IMG_0005.JPG")))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, jpeg.RawFormat.Guid);
                Assert.Equal(new Size(16, 16), jpeg.Size);
            }
        }

        [Fact]
        public void OpenOfAHeifPhotoAdjustedReadsItsJpegFromTheStart()
        {
            MemoryStream read = new MemoryStream();
            using (Stream stream = PhotoNamed("IMG_0005.HEIC").Open(IOSPhotoFileType.PhotoAdjOrigin, FileStreamAccess.Read, FileOptions.None))
            {
                stream.CopyTo(read);
            }
            read.Position = 0;
            using (Image jpeg = Image.FromStream(read))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, jpeg.RawFormat.Guid);
                Assert.Equal(new Size(16, 16), jpeg.Size);
            }
        }

        [Fact]
        public void GetOfAPhotoWhoseFileIsMissingFails()
        {
            Photo deleted = PhotoNamed("IMG_0003.PNG");
            File.Delete(DeviceFile("DCIM/100APPLE/IMG_0003.PNG"));
            string target = Path.Combine(outDir, "IMG_0003.PNG");

            Assert.False(deleted.Get(new MutableFileInfo(target), null, null).WaitDone());
            Assert.False(File.Exists(target));
        }

        [Fact]
        public void ThumbnailsComeFromTheClosestFormatWithoutItsPaddingElseFromTheJpegs()
        {
            // 120x120 is format 4031 exactly; 150x150 is format 3141 (150 + inset 8 each way,
            // a 2-pixel border), whose inset and border are cut off; 40x40 is closest to 4031.
            Assert.Equal(4031, Manager.GetThumbFormat(new Size(120, 120)).id);
            Assert.Equal(3141, Manager.GetThumbFormat(new Size(150, 150)).id);
            Assert.Equal(4031, Manager.GetThumbFormat(new Size(40, 40)).id);

            Photo selfie = PhotoNamed("IMG_0002.PNG");
            Color picture = BlockColour("DCIM/100APPLE/IMG_0002.PNG");
            foreach (int size in new[] { 120, 150 })
            {
                string file = Path.Combine(outDir, "thumb" + size + ".png");
                Assert.True(selfie.GetThumbnail(new MutableFileInfo(file), new Size(size, size), null, null).WaitDone());
                using (Bitmap thumb = new Bitmap(file))
                {
                    Assert.Equal(new Size(size, size), thumb.Size);
                    Assert.Equal(picture, thumb.GetPixel(0, 0));
                    Assert.Equal(picture, thumb.GetPixel(size - 1, size - 1));
                }
            }

            // IMG_0004's index is past the .ithmb files: the device's JPEG of it is copied, and
            // it is the cover of the library folder.
            string cover = Path.Combine(outDir, "cover.jpg");
            Assert.True(Manager.Folders.LibraryFolder.GetThumbnail(new MutableFileInfo(cover), new Size(120, 120), null, null).WaitDone());
            Assert.Equal(File.ReadAllBytes(DeviceFile("PhotoData/Thumbnails/V2/PhotoData/Sync/100SYNCD/IMG_0004.PNG/5005.JPG")), File.ReadAllBytes(cover));

            Assert.False(Manager.Folders.SimilarFolder.GetThumbnail(new MutableFileInfo(Path.Combine(outDir, "none")), new Size(120, 120), null, null).WaitDone());
        }

        [Fact]
        public void OnlyThePhotoInTheFavoritesAlbumReadsFavorited()
        {
            Assert.Equal(new[] { "IMG_0001.TXT" }, Manager.Folders.CameraFolder.Items.Cast<Photo>().Where(p => p.Favorited).Select(p => p.FileName));
        }
    }
}

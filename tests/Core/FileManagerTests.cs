using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Browsing and editing the device's media files (AFC) through the hub's FileManager2.
    /// </summary>
    public class FileManagerTests : IClassFixture<StandInDevice>
    {
        private readonly StandInDevice standIn;

        public FileManagerTests(StandInDevice standIn)
        {
            this.standIn = standIn;
        }

        private FileManager2 Files
        {
            get { return ((IOSDevice)standIn.Device).FileManager; }
        }

        /// <summary>
        /// The local file of a device path under the media root.
        /// </summary>
        private string Local(string devicePath)
        {
            return Path.Combine(standIn.Root, "var/mobile/Media" + devicePath);
        }

        private static string TempFile(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "j6-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(path, text);
            return path;
        }

        private static string[] Names(IEnumerable<IDeviceFileInfo> infos)
        {
            return infos.Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// A folder of the device made for one test: a.txt, b.png, Sub/c.txt and an empty Empty/.
        /// </summary>
        private string MakeTree(string name)
        {
            string folder = "/Downloads/" + name;
            Directory.CreateDirectory(Local(folder + "/Sub"));
            Directory.CreateDirectory(Local(folder + "/Empty"));
            File.WriteAllText(Local(folder + "/a.txt"), "text a");
            File.WriteAllText(Local(folder + "/b.png"), "picture b");
            File.WriteAllText(Local(folder + "/Sub/c.txt"), "text c");
            return folder;
        }

        [Fact]
        public void BrowseListsFilesFoldersSizesHashesAndContents()
        {
            FileManager2 files = Files;
            string folder = MakeTree("Browse");

            Assert.Equal(new[] { "a.txt", "b.png" }, Names(files.GetFiles(folder)));
            Assert.Equal(new[] { "Empty", "Sub" }, Names(files.GetDirectories(folder)));
            Assert.Equal(new[] { "Empty", "Sub", "a.txt", "b.png", "c.txt" }, Names(files.GetDirAllFiles(folder)));
            Assert.Empty(files.GetFileAndDirectories(folder + "/Empty"));

            Assert.True(files.Exists(folder + "/a.txt") && files.Exists(folder + "/Sub") && files.IsDirectory(folder + "/Sub"));
            Assert.False(files.Exists(folder + "/none.txt"));
            Assert.Null(files.GetFileInfo(folder + "/none.txt"));
            Assert.Equal(6L, files.FileSize(folder + "/a.txt"));
            using (MD5 md5 = MD5.Create())
            {
                string expected = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(Local(folder + "/b.png")))).Replace("-", "").ToLowerInvariant();
                Assert.Equal(expected, files.GetFileHash(folder + "/b.png", HashAlgorithmType.Md5));
            }
            using (StreamReader reader = new StreamReader(files.Open(folder + "/Sub/c.txt", FileStreamAccess.Read, FileOptions.None)))
            {
                Assert.Equal("text c", reader.ReadToEnd());
            }
        }

        [Fact]
        public void SearchReportsTheMatchesOfEachFolder()
        {
            string folder = MakeTree("Search");
            List<string> found = new List<string>();
            IAsyncTask search = Files.Search(folder, ".TXT", null, (sender, e) =>
            {
                lock (found)
                {
                    found.AddRange(((System.Collections.IEnumerable)e.Items).Cast<string>());
                }
            }, null);

            Assert.True(search.WaitDone());
            Assert.Equal(new[] { folder + "/Sub/c.txt", folder + "/a.txt" }, found.OrderBy(p => p, StringComparer.Ordinal).ToArray());
        }

        [Fact]
        public void CancelledSearchGoesIntoNoFurtherFolder()
        {
            string folder = MakeTree("Cancel");
            System.Threading.ManualResetEvent started = new System.Threading.ManualResetEvent(false);
            IAsyncTask search = null;
            int pages = 0;
            search = Files.Search(folder, ".TXT", null, (sender, e) =>
            {
                if (System.Threading.Interlocked.Increment(ref pages) == 1)
                {
                    started.WaitOne();
                    search.Cancel();
                }
            }, null);
            started.Set();
            search.WaitDone();

            // The folder's files and its folder names report; Sub is not searched after the cancel.
            Assert.Equal(2, pages);
        }

        [Fact]
        public void ContentsAndDrivesLoadFromTheDevice()
        {
            FileManager2 files = Files;
            string folder = MakeTree("Contents");
            IDeviceFileInfoList list = files.GetContents(folder, null);
            Assert.True(list.Load(null, null).WaitDone());
            Assert.Equal(new[] { "Empty", "Sub", "a.txt", "b.png" }, list.Select(i => ((IOSFileSystemInfo)i).Name).OrderBy(n => n, StringComparer.Ordinal).ToArray());

            IOSDirectoryInfo dir = new IOSDirectoryInfo(files, null, folder);
            Assert.Equal(new[] { "Empty", "Sub" }, dir.GetContents(SearchContentOptions.Directories).Select(i => ((IOSFileSystemInfo)i).Name).OrderBy(n => n, StringComparer.Ordinal).ToArray());

            Assert.True(files.Drives.Load(null, null).WaitDone());
            IDeviceDriveInfo data = ((DriveList)files.Drives).Find("/");
            Assert.Equal(59500000000L, data.TotalSize);
            Assert.Equal(31250000000L, data.AvailableFreeSpace);
        }

        [Fact]
        public void EditPutsGetsRenamesMovesCopiesAndDeletes()
        {
            FileManager2 files = Files;
            Assert.True(files.CreateDirectory("/Downloads/Edit/Sub"));
            Assert.True(files.PutFile("/Downloads/Edit/a.txt", new FileProvider(TempFile("put")), null, null).WaitDone());
            Assert.Equal("put", File.ReadAllText(Local("/Downloads/Edit/a.txt")));

            string back = Path.Combine(Path.GetTempPath(), "j6-" + Guid.NewGuid().ToString("N"));
            Assert.True(files.GetFile("/Downloads/Edit/a.txt", new MutableFileInfo(back), null, null).WaitDone());
            Assert.Equal("put", File.ReadAllText(back));

            Assert.True(files.Rename("/Downloads/Edit/a.txt", "b.txt"));
            Assert.True(files.MoveFile("/Downloads/Edit/b.txt", "/Downloads/Edit/Sub/c.txt", false, null, null).WaitDone());
            Assert.True(files.MoveFile("/Downloads/Edit/Sub/c.txt", "/Downloads/Edit/d.txt", true, null, null).WaitDone());
            Assert.Equal("put", File.ReadAllText(Local("/Downloads/Edit/Sub/c.txt")));
            Assert.Equal("put", File.ReadAllText(Local("/Downloads/Edit/d.txt")));

            using (Stream stream = files.Open("/Downloads/Edit/d.txt", FileStreamAccess.Write, FileOptions.None))
            {
                stream.Write(new byte[] { (byte)'w' }, 0, 1);
            }
            Assert.Equal("w", File.ReadAllText(Local("/Downloads/Edit/d.txt")));

            Assert.True(files.Delete("/Downloads/Edit/d.txt"));
            Assert.False(files.Delete("/Downloads/Edit/d.txt"));
            // A folder goes with everything in it.
            Assert.True(files.Delete("/Downloads/Edit"));
            Assert.False(Directory.Exists(Local("/Downloads/Edit")));
        }

        [Fact]
        public void GetOfAMissingFileFails()
        {
            string back = Path.Combine(Path.GetTempPath(), "j6-" + Guid.NewGuid().ToString("N"));
            AsyncTask get = (AsyncTask)Files.GetFile("/Downloads/None.txt", new MutableFileInfo(back), null, null);
            Assert.False(get.WaitDone());
            Assert.IsType<MobileFileNotFoundException>(get.Error);
        }

        [Fact]
        public void BackupCopiesArePreferredAndTheDeviceFileIsTheFallback()
        {
            FileManager2 files = Files;
            string backup = TempFile("backup copy");
            string back = Path.Combine(Path.GetTempPath(), "j6-" + Guid.NewGuid().ToString("N"));
            Assert.True(files.GetBackupFile(backup, "/Books/Sample.txt", new MutableFileInfo(back), null, null).WaitDone());
            Assert.Equal("backup copy", File.ReadAllText(back));

            Assert.True(files.GetBackupFile(backup + ".none", "/Books/Sample.txt", new MutableFileInfo(back), null, null).WaitDone());
            Assert.Equal(File.ReadAllText(Local("/Books/Sample.txt")), File.ReadAllText(back));

            using (StreamReader reader = new StreamReader(files.Open(backup, "/Books/Sample.txt", FileStreamAccess.Read, FileOptions.None)))
            {
                Assert.Equal("backup copy", reader.ReadToEnd());
            }
            Assert.Null(files.OpenBackupFile(backup + ".none", FileStreamAccess.Read, FileOptions.None));
        }

        [Fact]
        public void SavedListChangesAreSentOnce()
        {
            FileManager2 files = Files;
            Assert.True(files.CreateDirectory("/Downloads/List"));
            File.WriteAllText(Local("/Downloads/List/old.txt"), "old");
            IOSDirectoryInfo dir = new IOSDirectoryInfo(files, null, "/Downloads/List");
            IOSFileInfoList list = (IOSFileInfoList)dir.Contents;
            Assert.True(list.Load(null, null).WaitDone());

            files.BeginTransaction();
            list.AddDirectory("Made");
            IOSFileSystemInfo old = list.Cast<IOSFileSystemInfo>().Single(i => i.Name == "old.txt");
            old.Name = "new.txt";
            IOSFileInfo2 put = (IOSFileInfo2)list.AddFile("put.txt");
            IAsyncTask upload = put.Put(new FileProvider(TempFile("listed")), null, null);
            IAsyncTask save = list.Save(null, null);
            Assert.True(files.Commit(-1, null, null).WaitDone());
            Assert.True(save.WaitDone() && upload.WaitDone());
            Assert.Equal(new[] { "Made", "new.txt", "put.txt" },
                Directory.GetFileSystemEntries(Local("/Downloads/List")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
            Assert.All(list.Cast<IOSFileSystemInfo>(), i => Assert.Equal(DataItemState.Unchanged, i.ItemState));

            // A second save sends only the new change: the rename and the folder are not made again.
            files.BeginTransaction();
            list.Cast<IOSFileSystemInfo>().Single(i => i.Name == "Made").Delete();
            IAsyncTask save2 = list.Save(null, null);
            Assert.True(files.Commit(-1, null, null).WaitDone());
            Assert.True(save2.WaitDone());
            Assert.False(Directory.Exists(Local("/Downloads/List/Made")));
            Assert.Equal(2, list.Count());
        }

        [Fact]
        public void ALinkMadeInANewFolderIsSavedAfterIt()
        {
            FileManager2 files = Files;
            Assert.True(files.CreateDirectory("/Downloads/Nest"));
            IOSFileInfoList list = (IOSFileInfoList)new IOSDirectoryInfo(files, null, "/Downloads/Nest").Contents;
            Assert.True(list.Load(null, null).WaitDone());

            files.BeginTransaction();
            IOSFileInfoList outer = (IOSFileInfoList)((IOSDirectoryInfo)list.AddDirectory("Outer")).Contents;
            outer.AddLink("Link", "/Downloads", FileSystemType.Directory, FileLinkType.SymbolicLink);
            IAsyncTask save = list.Save(null, null);
            Assert.True(files.Commit(-1, null, null).WaitDone());
            Assert.True(save.WaitDone());
            Assert.Equal(new[] { "Link" }, Directory.GetFileSystemEntries(Local("/Downloads/Nest/Outer")).Select(Path.GetFileName));
        }

        [Fact]
        public void ContentsReloadWithoutDoublesAndKeepOnlyTheSearchPattern()
        {
            IDeviceFileInfoList list = Files.GetContents(MakeTree("Pattern"), "*.txt");
            Assert.True(list.Load(null, null).WaitDone());
            Assert.True(list.Load(null, null).WaitDone());

            Assert.Equal(new[] { "a.txt" }, list.Select(i => ((IOSFileSystemInfo)i).Name));
        }
    }
}

using System.IO;
using System.Text;
using Xunit;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Tests
{
    public class AFCFileServiceTests : IClassFixture<StandInDevice>
    {
        private readonly StandInDevice standIn;

        public AFCFileServiceTests(StandInDevice standIn)
        {
            this.standIn = standIn;
        }

        private AFCFileService Files
        {
            get { return ((IOSDevice)standIn.Device).BaseDevice.FileService; }
        }

        /// <summary>
        /// Where the stand-in keeps a path of the AFC root (the phone's media folder).
        /// </summary>
        private string HostPath(string path)
        {
            return Path.Combine(standIn.Root, "var/mobile/Media" + path);
        }

        [Fact]
        public void FilesAreListedWrittenReadRenamedAndDeleted()
        {
            AFCFileService files = Files;
            Assert.True(files.Started);
            Assert.Contains("/DCIM", files.GetDirectories("/"));

            // Writing into a folder that is not there creates it.
            using (Stream stream = files.Create("/Notes/new/a.txt"))
            {
                byte[] text = Encoding.UTF8.GetBytes("hello world");
                stream.Write(text, 0, text.Length);
            }
            Assert.Equal("hello world", File.ReadAllText(HostPath("/Notes/new/a.txt")));
            Assert.Equal(new[] { "/Notes/new/a.txt" }, files.GetFiles("/Notes/new"));
            Assert.Equal(11, files.GetFileLength("/Notes/new/a.txt"));
            using (StreamReader reader = new StreamReader(files.OpenRead("/Notes/new/a.txt")))
            {
                Assert.Equal("hello world", reader.ReadToEnd());
            }

            Assert.True(files.Rename("/Notes/new/a.txt", "b.txt"));
            Assert.False(files.FileExists("/Notes/new/a.txt"));
            Assert.True(File.Exists(HostPath("/Notes/new/b.txt")));

            Assert.True(files.DeleteFile("/Notes/new/b.txt"));
            Assert.False(File.Exists(HostPath("/Notes/new/b.txt")));
            Assert.True(files.DeleteDirectory("/Notes"));
            Assert.False(Directory.Exists(HostPath("/Notes")));
        }

        [Fact]
        public void AStreamKeepsItsPositionAndASliceReadsOnlyItsWindow()
        {
            File.WriteAllText(HostPath("/digits.txt"), "0123456789");
            byte[] buffer = new byte[10];
            using (Stream stream = Files.OpenRead("/digits.txt"))
            {
                Assert.Equal(3, stream.Read(buffer, 0, 3));
                Assert.Equal(3, stream.Position);
                Assert.Equal(5, stream.Seek(2, SeekOrigin.Current));
                Assert.Equal(5, stream.Read(buffer, 0, 10));
                Assert.Equal("56789", Encoding.ASCII.GetString(buffer, 0, 5));
            }
            using (Stream slice = new IOSFileStream(Files, "/digits.txt", AFCFileMode.ReadOnly, 2, 4))
            {
                Assert.Equal(4, slice.Length);
                Assert.Equal("2345", new StreamReader(slice).ReadToEnd());
            }
        }

        [Fact]
        public void ASliceSoughtFromItsEndReadsFromThere()
        {
            File.WriteAllText(HostPath("/digits.txt"), "0123456789");
            byte[] buffer = new byte[10];
            using (Stream slice = new IOSFileStream(Files, "/digits.txt", AFCFileMode.ReadOnly, 2, 6))
            {
                Assert.Equal(1, slice.Read(buffer, 0, 1));
                Assert.Equal(3, slice.Seek(-3, SeekOrigin.End));
                Assert.Equal(3, slice.Read(buffer, 0, 10));
                Assert.Equal("567", Encoding.ASCII.GetString(buffer, 0, 3));
            }
        }

        [Fact]
        public void AMissingFileIsNotOpenedNorDownloadedAndTheDeviceIsLeftAsItWas()
        {
            Assert.Throws<MobileFileNotFoundException>(() => Files.OpenRead("/Gone/none.txt"));
            Assert.False(Directory.Exists(HostPath("/Gone")));

            string local = Path.Combine(standIn.Folder, "download.txt");
            AsyncTask task = Files.GetFile("/none.txt", local, null, null);
            task.Start();
            Assert.False(task.WaitDone());
            Assert.IsType<MobileFileNotFoundException>(task.Error);
            Assert.False(File.Exists(local));
        }
    }
}

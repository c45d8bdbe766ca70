using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The app jobs that leave the device as it is: the installed apps and the app list
    /// (installation_proxy Browse on the sample device's apps.plist), an app extracted through
    /// installation_proxy Archive, its icon from SpringBoard, and the app documents of a backup.
    /// </summary>
    public class AppJobTests : IClassFixture<StandInDevice>
    {
        private const string Reader = "com.example.standin.reader";

        private readonly StandInDevice standIn;
        private readonly IOSDevice device;

        public AppJobTests(StandInDevice standIn)
        {
            this.standIn = standIn;
            device = (IOSDevice)standIn.Device;
        }

        private iOSAppItem LoadApp(string id)
        {
            Assert.True(device.AppManager.Applications.Load(null, null).WaitDone());
            return (iOSAppItem)device.AppManager.Applications.Find(id);
        }

        /// <summary>
        /// The bundle ids of the apps the device folder's apps.plist lists, in its order.
        /// </summary>
        private string[] InstalledIds()
        {
            return Regex.Matches(File.ReadAllText(Path.Combine(standIn.Folder, "apps.plist")), @"<key>CFBundleIdentifier</key>\s*<string>([^<]*)</string>")
                .Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private string OutFile(string name)
        {
            string dir = Path.Combine(standIn.Folder, "out");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        [Fact]
        public void ApplicationsLoadListsEveryInstalledApp()
        {
            iOSAppItem reader = LoadApp(Reader);

            IAppItemList apps = device.AppManager.Applications;
            Assert.Equal(SyncState.Synced, apps.SyncState);
            Assert.Equal(InstalledIds().Length, apps.Count);
            Assert.Equal("Stand-in Reader", reader.DisplayName);
            Assert.Equal("1.2", reader.Version);
            Assert.Equal(12, reader.VersionCode);
            Assert.Equal("9C8D7E6F-5A4B-4C3D-8E2F-1A0B9C8D7E01", reader.SandboxName);
            Assert.False(reader.IsSystem);
            Assert.True(((iOSAppItem)apps.Find("COM.APPLE.MOBILESAFARI")).IsSystem);
        }

        [Fact]
        public void AppListHoldsTheThirdPartyApps()
        {
            IAppListItemList list = device.AppListManager.AppList;
            Assert.True(list.Load(null, null).WaitDone());

            Assert.Equal(SyncState.Synced, list.SyncState);
            Assert.Equal(InstalledIds().Where(id => !id.StartsWith("com.apple")), list.Cast<IAppListItem>().Select(a => a.Id));
            Assert.Contains(list.Cast<IAppListItem>(), a => a.Id == "net.whatsapp.WhatsApp");
            Assert.Equal("Stand-in Reader", list.Find(Reader).Name);
        }

        [Fact]
        public void GetExtractsTheAppAsAnArchive()
        {
            iOSAppItem reader = LoadApp(Reader);
            string zip = OutFile("reader.zip");

            Assert.True(reader.Get(new MutableFileInfo(zip), null, null).WaitDone());

            Assert.True(File.Exists(Path.Combine(standIn.Root, "var/mobile/Media/ApplicationArchives", Reader + ".zip")));
            using (ZipFile archive = new ZipFile(zip))
            {
                Assert.NotNull(archive.GetEntry("Payload/Reader.app/Info.plist"));
            }
            using (Stream open = reader.Open(FileStreamAccess.Read, FileOptions.None))
            {
                Assert.Equal(new FileInfo(zip).Length, open.Length);
            }
        }

        [Fact]
        public void GetThumbnailWritesTheAppIcon()
        {
            iOSAppItem reader = LoadApp(Reader);
            string png = OutFile("reader.png");

            Assert.True(reader.GetThumbnail(new MutableFileInfo(png), new Size(60, 60), null, null).WaitDone());

            Assert.Equal(File.ReadAllBytes(Path.Combine(standIn.Folder, "icons", Reader + ".png")), File.ReadAllBytes(png));
        }

        [Fact]
        public void DocumentSystemServesTheAppContainer()
        {
            Protocols.AFCFileService container = (Protocols.AFCFileService)LoadApp(Reader).DocumentSystem;

            Assert.True(container.Started);
            Assert.Equal(new[] { "/Documents/cover.png", "/Documents/welcome.txt" }, container.GetFiles("/Documents").OrderBy(n => n));
        }

        [Fact]
        public void AppDocumentsLoadFromTheBackupAndExport()
        {
            IAppDocumentList apps = device.AppDocumentManager.Apps;
            Assert.True(apps.Load(null, null).WaitDone());

            AppDocumentItem reader = (AppDocumentItem)apps.Find(Reader);
            Assert.Equal("Stand-in Reader", reader.AppName);
            AppDocumentFile welcome = (AppDocumentFile)reader.Documents.Find("Documents/welcome.txt");
            string expected = File.ReadAllText(Path.Combine(standIn.Root, "var/mobile/Containers/Data/Application/9C8D7E6F-5A4B-4C3D-8E2F-1A0B9C8D7E01/Documents/welcome.txt"));
            string exported = OutFile("welcome.txt");
            Assert.True(welcome.Get(new MutableFileInfo(exported), null, null).WaitDone());
            Assert.Equal(expected, File.ReadAllText(exported));
            using (StreamReader open = new StreamReader(welcome.Open(FileStreamAccess.Read, FileOptions.None)))
            {
                Assert.Equal(expected, open.ReadToEnd());
            }
            string thumbnail = OutFile("cover-thumbnail");
            Assert.True(((AppDocumentFile)reader.Documents.Find("Documents/cover.png")).GetThumbnail(new MutableFileInfo(thumbnail), new Size(60, 60), null, null).WaitDone());
            using (Image image = Image.FromFile(thumbnail))
            {
                Assert.Equal(new Size(1, 1), image.Size);
            }
            // The app's own thumbnail is its icon.
            Assert.True(reader.GetThumbnail(new MutableFileInfo(OutFile("reader-app-icon.png")), new Size(60, 60), null, null).WaitDone());
        }

        [Fact]
        public void GroupDocumentsLandUnderTheirApp()
        {
            IAppDocumentList apps = device.AppDocumentManager.Apps;
            Assert.True(apps.Load(null, null).WaitDone());

            Assert.DoesNotContain(apps.Cast<IAppDocumentItem>(), a => a.AppId.StartsWith("."));
            Assert.NotNull(((AppDocumentItem)apps.Find(Reader)).Documents.Find("shared.txt"));
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The app jobs that change the device: installing an .ipa and uninstalling an app through
    /// installation_proxy (the stand-in keeps them in the device folder's apps.plist), and what
    /// they do with a package without an Info.plist or an app that is not installed. Each test
    /// works on apps of its own.
    /// </summary>
    public class AppChangeTests : IClassFixture<StandInDevice>
    {
        private const string Reader = "com.example.standin.reader";
        private const string ReaderContainer = "var/mobile/Containers/Data/Application/9C8D7E6F-5A4B-4C3D-8E2F-1A0B9C8D7E01";

        private readonly StandInDevice standIn;
        private readonly AppItemList apps;

        public AppChangeTests(StandInDevice standIn)
        {
            this.standIn = standIn;
            apps = (AppItemList)((IOSDevice)standIn.Device).AppManager.Applications;
            Assert.True(apps.Load(null, null).WaitDone());
        }

        private string AppsPlist
        {
            get { return File.ReadAllText(Path.Combine(standIn.Folder, "apps.plist")); }
        }

        /// <summary>
        /// An .ipa made here: Payload/Demo.app with the given Info.plist (none when null) and the
        /// app's executable.
        /// </summary>
        private string MakeIpa(string infoPlist)
        {
            string ipa = Path.Combine(standIn.Folder, Guid.NewGuid().ToString("N") + ".ipa");
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(ipa)))
            {
                if (infoPlist != null)
                {
                    Add(zip, "Payload/Demo.app/Info.plist", infoPlist);
                }
                Add(zip, "Payload/Demo.app/Demo", "demo executable");
            }
            return ipa;
        }

        private static void Add(ZipOutputStream zip, string name, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            zip.PutNextEntry(new ZipEntry(name));
            zip.Write(data, 0, data.Length);
            zip.CloseEntry();
        }

        [Fact]
        public void PutInstallsAnIpaAndListsTheApp()
        {
            string ipa = MakeIpa("<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>"
                + "<key>CFBundleIdentifier</key><string>com.example.demo</string><key>CFBundleDisplayName</key><string>Demo</string>"
                + "<key>CFBundleExecutable</key><string>Demo</string><key>CFBundleVersion</key><string>3</string>"
                + "<key>CFBundleShortVersionString</key><string>3.0</string></dict></plist>");
            int count = apps.Count;
            iOSAppItem demo = (iOSAppItem)apps.Add(ipa);

            Assert.True(demo.Put(new FileProvider(ipa), null, null).WaitDone());

            Assert.Equal(DataItemState.Unchanged, demo.ItemState);
            Assert.Equal("com.example.demo", demo.PackageName);
            Assert.Equal("Demo", demo.DisplayName);
            Assert.Equal("3.0", demo.Version);
            Assert.Equal(36, demo.SandboxName.Length);
            Assert.True(File.Exists(Path.Combine(standIn.Root, demo.Path.TrimStart('/'), "Demo")));
            Assert.Empty(Directory.GetFiles(Path.Combine(standIn.Root, "var/mobile/Media/PublicStaging")));
            Assert.True(apps.Load(null, null).WaitDone());
            Assert.Equal(count + 1, apps.Count);
            Assert.Equal("Demo", apps.Find("com.example.demo").DisplayName);
        }

        [Fact]
        public void AnIpaWithoutInfoPlistIsRefusedBeforeAnythingIsSent()
        {
            string before = AppsPlist;
            string ipa = MakeIpa(null);
            iOSAppItem demo = (iOSAppItem)apps.Add(ipa);

            AsyncTask put = (AsyncTask)demo.Put(new FileProvider(ipa), null, null);

            Assert.False(put.WaitDone());
            Assert.Contains("Info.plist", put.ErrorText);
            Assert.Equal(DataItemState.Added, demo.ItemState);
            Assert.Empty(Directory.GetFiles(Path.Combine(standIn.Root, "var/mobile/Media/PublicStaging")));
            Assert.Equal(before, AppsPlist);
        }

        [Fact]
        public void SaveOfADeletedAppUninstallsIt()
        {
            iOSAppItem reader = apps.Find(Reader);
            reader.Delete();

            Assert.True(reader.Save(null, null).WaitDone());

            Assert.Equal(DataItemState.Detached, reader.ItemState);
            Assert.Null(apps.Find(Reader));
            Assert.DoesNotContain(Reader, AppsPlist);
            Assert.False(Directory.Exists(Path.Combine(standIn.Root, ReaderContainer)));
        }

        [Fact]
        public void AnAppNoLongerOnThePhoneIsNeitherUninstalledExtractedNorOpened()
        {
            iOSAppItem kik = apps.Find("com.kik.chat");
            // The app is removed on the phone after the list was loaded.
            File.WriteAllText(Path.Combine(standIn.Folder, "apps.plist"), AppsPlist.Replace("<string>com.kik.chat</string>", "<string>com.kik.chat.removed</string>"));
            kik.Delete();

            AsyncTask uninstall = (AsyncTask)kik.Save(null, null);
            Assert.False(uninstall.WaitDone());
            Assert.StartsWith("ApplicationLookupFailed", uninstall.ErrorText);
            // The delete stays pending in the list.
            Assert.Equal(DataItemState.Deleted, kik.ItemState);

            string zip = Path.Combine(standIn.Folder, "kik.zip");
            Assert.False(kik.Get(new MutableFileInfo(zip), null, null).WaitDone());
            Assert.False(File.Exists(zip));
            Assert.Throws<MobileFileNotFoundException>(() => kik.Open(FileStreamAccess.Read, FileOptions.None));
            Assert.False(((Protocols.AFCFileService)kik.DocumentSystem).Started);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Moving the app list of an Android phone to the iPhone (AppManager.TransferAppList): each app
    /// is matched to its iOS app in the local app-list database, or else asked of the online
    /// lookup (here a stand-in on 127.0.0.1, named by the setting APPINFO_URL), and the matches
    /// go to the helper app on the phone (stubs/services/port.27015.py keeps what it gets).
    /// </summary>
    public class AppTransferTests : IClassFixture<StandInDevice>, IDisposable
    {
        private const string HelperApp = "com.syromex.mobilegoforios";
        private const string HelperEntry = "<dict><key>CFBundleIdentifier</key><string>" + HelperApp
            + "</string><key>CFBundleName</key><string>Helper</string><key>ApplicationType</key><string>User</string></dict>";

        private readonly StandInDevice standIn;
        private readonly HttpListener lookup = new HttpListener();
        private readonly List<string> asked = new List<string>();

        public AppTransferTests(StandInDevice standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Installs the helper app on the phone, or removes it.
        /// </summary>
        private void SetHelperApp(bool installed)
        {
            string apps = Path.Combine(standIn.Folder, "apps.plist");
            string text = File.ReadAllText(apps).Replace(HelperEntry, string.Empty);
            File.WriteAllText(apps, installed ? text.Replace("</array>", HelperEntry + "</array>") : text);
        }

        private IAsyncTask Transfer(SyncAppListHandle failed, params IDeviceAppItem[] android)
        {
            return ((IAppListTrans)((IOSDevice)standIn.Device).AppManager).TransferAppList(standIn.Device, android.ToList(), failed, null, null);
        }

        public void Dispose()
        {
            lookup.Close();
            Environment.SetEnvironmentVariable("ZALRELIN_APPINFO_URL", null);
            File.Delete(BaseConfig.Instance.Drivers.AppListTransDBPath);
            File.Delete(Path.Combine(standIn.Folder, "guard_applications.plist"));
        }

        /// <summary>
        /// The online lookup: knows Spotify only.
        /// </summary>
        private void StartLookup()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            lookup.Prefixes.Add("http://127.0.0.1:" + port + "/");
            lookup.Start();
            Environment.SetEnvironmentVariable("ZALRELIN_APPINFO_URL", "http://127.0.0.1:" + port + "/info?app_name={0}&package_name={1}");
            lookup.BeginGetContext(Answer, null);
        }

        private void Answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = lookup.EndGetContext(result);
                lookup.BeginGetContext(Answer, null);
            }
            catch (Exception)
            {
                return;
            }
            string package = context.Request.QueryString["package_name"];
            lock (asked)
            {
                asked.Add(package);
            }
            string json = package == "com.spotify.music"
                ? "{\"msg\":\"ok\",\"data\":{\"ios_track_id\":324684580,\"ios_icon\":\"http://icons/spotify.png\",\"ios_track_view_url\":\"http://apps/spotify\","
                    + "\"ios_bundle_id\":\"com.spotify.client\",\"ios_name\":\"Spotify\",\"android_icon\":\"http://icons/spotify-android.png\"}}"
                : "{\"msg\":\"not found\"}";
            byte[] body = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The local app-list database, knowing WhatsApp.
        /// </summary>
        private static void MakeLocalDb()
        {
            string path = BaseConfig.Instance.Drivers.AppListTransDBPath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (SQLiteConnection db = new SQLiteConnection("Data Source=" + path))
            {
                db.Open();
                using (SQLiteCommand create = new SQLiteCommand("CREATE TABLE apps (android_name TEXT, android_package_name TEXT, android_icon TEXT, ios_name TEXT,"
                    + " ios_bundle_id TEXT, ios_track_view_url TEXT, ios_track_id INTEGER, ios_icon TEXT);"
                    + " INSERT INTO apps VALUES ('WhatsApp', 'com.whatsapp', '', 'WhatsApp Messenger', 'net.whatsapp.WhatsApp', 'http://apps/whatsapp', 310633997, 'http://icons/whatsapp.png');", db))
                {
                    create.ExecuteNonQuery();
                }
            }
        }

        private static int CountRows(string androidPackage)
        {
            using (SQLiteConnection db = new SQLiteConnection("Data Source=" + BaseConfig.Instance.Drivers.AppListTransDBPath))
            using (SQLiteCommand count = new SQLiteCommand("SELECT COUNT(*) FROM apps WHERE android_package_name = @p", db))
            {
                db.Open();
                count.Parameters.AddWithValue("@p", androidPackage);
                return Convert.ToInt32(count.ExecuteScalar());
            }
        }

        [Fact]
        public void TransferAppListSendsTheMatchedAppsToTheHelperApp()
        {
            SetHelperApp(true);
            MakeLocalDb();
            StartLookup();
            List<IDeviceAppItem> failed = null;

            AsyncTask transfer = (AsyncTask)Transfer((sender, e) => failed = e.AppList,
                new AndroidApp("WhatsApp", "com.whatsapp"), new AndroidApp("Spotify", "com.spotify.music"), new AndroidApp("Mi Home", "com.xiaomi.smarthome"));
            bool done = transfer.WaitDone(60000);
            if (!transfer.IsCompleted)
            {
                transfer.Cancel();
            }

            Assert.True(done);
            Assert.Equal(new[] { "com.xiaomi.smarthome" }, failed.Select(a => a.PackageName));
            // WhatsApp was known locally; the others were asked of the lookup, and what it found is kept.
            Assert.Equal(new[] { "com.spotify.music", "com.xiaomi.smarthome" }, asked);
            Assert.Equal(1, CountRows("com.spotify.music"));
            NSDictionary sent = NSDictionary.FromFile(Path.Combine(standIn.Folder, "guard_applications.plist"));
            NSDictionary applications = sent.TryGetDict("Applications");
            Assert.Equal(new[] { "com.spotify.client", "net.whatsapp.WhatsApp" }, applications.Keys.Cast<string>().OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal("Spotify", applications.TryGetString("com.spotify.client/appName"));
            Assert.Equal(310633997L, applications.TryGetValue("net.whatsapp.WhatsApp/track_id", 0L));
        }

        [Fact]
        public void WithoutTheHelperAppTheTransferWaitsForItUntilCancelled()
        {
            SetHelperApp(false);
            StartLookup();
            bool reported = false;
            AsyncTask transfer = (AsyncTask)Transfer((sender, e) => reported = true, new AndroidApp("Spotify", "com.spotify.music"));

            Assert.False(transfer.WaitDone(1000));
            transfer.Cancel();
            Assert.False(transfer.WaitDone());
            Assert.Equal(TaskCompletedStatus.Cancel, transfer.CompletedStatus);
            Assert.False(reported);
            Assert.Empty(asked);
            Assert.False(File.Exists(Path.Combine(standIn.Folder, "guard_applications.plist")));
        }

        /// <summary>
        /// An app of the other phone: its name and package.
        /// </summary>
        private sealed class AndroidApp : IDeviceAppItem
        {
            public AndroidApp(string name, string package)
            {
                DisplayName = name;
                PackageName = package;
            }

            public string PackageName { get; private set; }

            public string DisplayName { get; private set; }

            public string Version
            {
                get { return "1.0"; }
            }

            public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
            {
                return null;
            }

            public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
            {
                return null;
            }
        }
    }
}

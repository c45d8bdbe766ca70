/*
 * Maps a list of Android apps to iOS counterparts and passes on those not yet on the device to a
 * build step. OnWork first re-checks the device's FindMyiPhone flag up to three times.
 * ConvertToiOSAppList then looks each Android package up in a local SQLite table and falls back to
 * a web request whose answers are written back into that table. Matches go to iosAppList and
 * misses to failedAppList. The misses are reported through syncAppFailed, then AppMbdbBuildTask
 * runs over iosAppList in a per-device folder, and its result becomes the task result.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device;
using Microsoft.Win32;
using System.IO;
using ZALRELIN.Configuration;
using ZALRELIN.Common.Data;
using ZALRELIN.Serialization;
using System.Net;
using System.Net.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZALRELIN.Device.IOS.Apps
{
    internal class AppTransByRestoreTask : AsyncTask
    {
        private IOSDevice device;
        private List<IDeviceAppItem> androidAPPlist;
        /// <summary>
        /// Filled by ConvertToiOSAppList with matched apps that are not already installed; this is
        /// the list the build step receives.
        /// </summary>
        private List<iOSAppItem> iosAppList;
        /// <summary>
        /// Path of the SQLite file that caches Android-to-iOS mappings; the file is downloaded when
        /// it is absent.
        /// </summary>
        private string localDbPath;
        private SyncAppListHandle syncAppFailed;
        /// <summary>
        /// Android apps that neither the cache nor the web request could map; they are reported to
        /// syncAppFailed before the build starts.
        /// </summary>
        private List<IDeviceAppItem> failedAppList;

        public AppTransByRestoreTask(IOSDevice device, List<IDeviceAppItem> androidAPPlist, SyncAppListHandle syncAppFailed,
            SyncCompletedHandler completed, object userstate)
            : base(completed, userstate)
        {
            this.device = device;
            this.syncAppFailed = syncAppFailed;
            this.androidAPPlist = androidAPPlist;
            this.localDbPath = ZALRELIN.Configuration.BaseConfig.Instance.Drivers.AppListTransDBPath;
            iosAppList = new List<iOSAppItem>();
            failedAppList = new List<IDeviceAppItem>();
        }

        protected override bool OnWork(object workUserState)
        {
            
            // A null or empty list ends the task at once with a true result, before any device
            // check runs.
            if (androidAPPlist == null || androidAPPlist.Count <= 0)
            {
                Loger.WriteLine("AppTrans app list is null", LogLevel.LOG_LEV_ERROR);
                return true;
            }

            int i = 0;
            // Reads the flag up to three times, reporting a failed step and sleeping one second
            // after each positive reading; the loop breaks as soon as the flag reads false.
            for (i = 0; i < 3; i++)
            {
                if (this.device.BaseDevice.Info.FindMyiPhone == true)
                {
                    OnStepChanged("FindMyiPhone", true, TaskCompletedStatus.FAILED);
                    Sleep(1000);
                }
                else
                    break;
            }
            // i reaches 3 only when all three readings saw the flag set, e.g. at the 0 s, 1 s and
            // 2 s checks; a clear reading on the third pass breaks with i == 2 and the task goes
            // on.
            if (i == 3)
            {
                Loger.WriteLine("Device find my iphone is open", LogLevel.LOG_LEV_ERROR);
                return false;
            }

            // StartAppTrans returns false only for an empty list, which is already ruled out
            // above, so conversion errors do not stop the task here; they only leave iosAppList
            // shorter.
            if (!StartAppTrans())
            {
                Loger.WriteLine("Android applist convert ", LogLevel.LOG_LEV_ERROR);
                return false;
            }


            // The working folder sits under the app data path and is named by the device UDID, so
            // each device gets its own folder.
            String apptransPath = System.IO.UnixPath.Combine(BaseConfig.MyAppDataPath, "apptrans", device.BaseDevice.UDID);
            Loger.WriteLine("AppTrans path is: " + apptransPath, LogLevel.LOG_LEV_ERROR);
            // A failure to create the folder is only logged; the build step still runs with this
            // path.
            try
            {
                if (!System.IO.Directory.Exists(apptransPath))
                    System.IO.Directory.CreateDirectory(apptransPath);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("AppTrans create dir faiedld: " + apptransPath, ex);
            }

            // Raised before the build, so listeners receive the misses even if the build step
            // later fails.
            if (syncAppFailed != null)
                syncAppFailed(null, new SyncAppListEventArgs(failedAppList));

            AppMbdbBuildTask mbdbBuildTask = new AppMbdbBuildTask(device, iosAppList, apptransPath, null, null);
            return ExecuteTask(mbdbBuildTask);
        }

        /// <summary>
        /// Guards against an empty list and runs the conversion; it returns true whenever the list
        /// has items, whatever the conversion produced.
        /// </summary>
        private bool StartAppTrans()
        {
            bool result = true;
            if (androidAPPlist == null || androidAPPlist.Count <= 0)
            {
                Loger.WriteLine("StartAppTrans app list is null", LogLevel.LOG_LEV_ERROR);
                return false;
            }

            ConvertToiOSAppList();
            return result;
        }

        /// <summary>
        /// For each Android app, tries the SQLite cache first and then the web request. A match is
        /// added to iosAppList unless its bundle id is already installed, and a miss is added to
        /// failedAppList. Any exception escaping the loop is logged, and items already added to
        /// either list stay there.
        /// </summary>
        private void ConvertToiOSAppList()
        {
            try
            {
                if (androidAPPlist == null || androidAPPlist.Count <= 0)
                {
                    Loger.WriteLine("StartAppTrans app list is null", LogLevel.LOG_LEV_ERROR);
                    return;
                }

                SqliteHelper helper = null;
                // When the cache file is missing it is downloaded; if the download leaves no file,
                // helper stays null, so every app goes to the web request and nothing is cached.
                if (System.IO.File.Exists(localDbPath))
                {
                    helper = new SqliteHelper(localDbPath);
                }
                else
                {
                    downloadAppListDB();
                    if (System.IO.File.Exists(localDbPath))
                        helper = new SqliteHelper(localDbPath);
                }

                AppManager appmanager = new AppManager(device);
                // The column aliases match the transApp field names; rows are chosen by exact
                // Android package name.
                string sql = "select ios_name as name, ios_bundle_id as appid, ios_track_view_url as downurl, ios_track_id as trackid, ios_icon as iconurl, android_name as android_appname, android_package_name as android_appid, android_icon as android_appicon  from apps where android_package_name = @packagename";
                foreach (IDeviceAppItem app in androidAPPlist)
                {
                    // Apps without a display name or package name are skipped and end up in
                    // neither list.
                    if (string.IsNullOrEmpty(app.DisplayName) || string.IsNullOrEmpty(app.PackageName))
                        continue;

                    transApp trans = null;
                    if(helper != null)
                        trans = helper.ExecuteDataItem<transApp>(sql, new System.Data.SQLite.SQLiteParameter("@packagename", app.PackageName));

                    if (trans == null)
                    {
                        // A request exception is logged and treated as no match, so the app goes
                        // to failedAppList instead of ending the loop.
                        try
                        {
                            trans = RequestAppInfo(app.DisplayName, app.PackageName);
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine("RequestAppInfo failed: " + app.PackageName, ex);
                        }
                        // Only answers from the web request are written back, so a later run finds
                        // them in the cache.
                        if(trans != null)
                            InsterLocalDb(helper, trans);
                    }

                    if (trans != null)
                    {
                        // check app is installed.
                        bool isInstalled = false;
                        // Installed apps are loaded the first time a match needs them; the count
                        // is checked again for each app, so a device with no apps triggers a
                        // reload for every matched app.
                        if(appmanager.Applications.Count <= 0)
                        {
                            Loger.WriteLine("Start load all apps=================", LogLevel.LOG_LEV_ERROR);
                            IMobileReadSyncHelper.Load(appmanager.Applications).WaitDone();
                            Loger.WriteLine("End load all apps===============", LogLevel.LOG_LEV_ERROR);
                        }

                        for (int i = 0; i < appmanager.Applications.Count; i++)
                        {
                            // string.Equals with two arguments is ordinal and case-sensitive; here
                            // it compares installed package names with the iOS bundle id.
                            if (string.Equals(appmanager.Applications[i].PackageName, trans.appid))
                            {
                                Loger.WriteLine("App have installed: " + trans.appid + ", app name is: " + trans.name, LogLevel.LOG_LEV_ERROR);
                                isInstalled = true;
                                break;
                            }
                        }
                        // Apps that are already installed are dropped and go to neither list.
                        if (isInstalled == false)
                        {
                            iOSAppItem item = new iOSAppItem(appmanager, trans.name, trans.appid, trans.iconurl, trans.trackid);
                            iosAppList.Add(item);
                        }
                    }
                    else
                    {
                        failedAppList.Add(app);
                    }
                }
                if (helper != null)
                {
                    helper.Close();
                    helper = null;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ConvertToiOSAppList failed: ", ex);
            }
        }

        /// <summary>
        /// Downloads the configured mapping database to localDbPath; callers check File.Exists
        /// afterwards because nothing is returned.
        /// </summary>
        private void downloadAppListDB()
        {
            Loger.WriteLine("Start download applist db=============", LogLevel.LOG_LEV_ERROR);
            HttpHelper.HttpDownloadFile(ZALRELIN.Configuration.BaseConfig.Instance.Drivers.AppListTransUrl, localDbPath);
        }

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None, meaning the chain, name
        /// and availability checks all passed.
        /// </summary>
        private bool RemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Row shape shared by the SQLite query, the insert and the web response; each public field
        /// matches a column alias of the query.
        /// </summary>
        private class transApp
        {
            [System.Reflection.Obfuscation]
            public string name;
            [System.Reflection.Obfuscation]
            public string appid;
            [System.Reflection.Obfuscation]
            public string downurl;
            [System.Reflection.Obfuscation]
            public long trackid;
            [System.Reflection.Obfuscation]
            public string iconurl;

            [System.Reflection.Obfuscation]
            public string android_appname;
            [System.Reflection.Obfuscation]
            public string android_appid;
            [System.Reflection.Obfuscation]
            public string android_appicon;
        }

        /// <summary>
        /// Writes one remote mapping to the cache as a new row. It does nothing when the helper or
        /// the app is null, and logs rather than throws if the insert fails.
        /// </summary>
        private void InsterLocalDb(SqliteHelper helper, transApp app)
        {
            try
            {
                if (app == null || helper == null)
                    return;

                string sql = "insert into apps(android_name, android_package_name, android_icon, ios_name, ios_bundle_id, ios_track_view_url, ios_track_id, ios_icon) " +
                                "values(@android_appname, @android_appid, @android_icon, @name, @appid, @downloadurl, @trackid, @iconurl)";
                if (helper != null)
                {
                    System.Data.SQLite.SQLiteParameter[] para = new System.Data.SQLite.SQLiteParameter[]{
                         new System.Data.SQLite.SQLiteParameter("@android_appname", app.android_appname),
                        new System.Data.SQLite.SQLiteParameter("@android_appid", app.android_appid),
                        new System.Data.SQLite.SQLiteParameter("@android_icon", app.android_appicon),
                        new System.Data.SQLite.SQLiteParameter("@name", app.name),
                        new System.Data.SQLite.SQLiteParameter("@appid", app.appid),
                        new System.Data.SQLite.SQLiteParameter("@downloadurl", app.downurl),
                        new System.Data.SQLite.SQLiteParameter("@trackid", app.trackid),
                        new System.Data.SQLite.SQLiteParameter("@iconurl", app.iconurl)
                    };
                    helper.ExecuteNonQuery(sql, para);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("InsterLocalDb app failed:", ex);
            }
        }

        /// <summary>
        /// Calls the web service with the app name and package name escaped, e.g. "My App" becomes
        /// My%20App. It builds a transApp only when msg equals ok in any letter case and data
        /// yields a non-zero ios_track_id.
        /// </summary>
        private transApp RequestAppInfo(string appname, string packageName)
        {
            transApp result = null;
            string url = string.Format("https://api-imei.example/mt/v1/app/get-ios-info?app_name={0}&package_name={1}", Uri.EscapeDataString(appname), Uri.EscapeDataString(packageName));
            HttpHelper httphelp = HttpHelper.Instance;
            // ServicePointManager settings are process-wide, so these protocol and certificate
            // choices also apply to later requests made elsewhere in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
            string strResult = httphelp.Get(url);
            // A body that is not a JSON object gives null, and the method then returns null
            // without logging.
            JObject json = JsonConvert.DeserializeObject(strResult) as JObject;
            if (json != null)
            {
                if (string.Equals(json["msg"].ToString(), "ok", StringComparison.InvariantCultureIgnoreCase))
                {
                    JObject o = json["data"] as JObject;
                    if (o != null)
                    {
                        long trackId = 0;
                        string iOSIcon = string.Empty;
                        string iOSTrackUrl = string.Empty;
                        string iOSBundleId = string.Empty;
                        string iOSName = string.Empty;
                        string android_icon = string.Empty;

                        // Fields are read in order; if one read throws, the fields before it keep
                        // their values and the rest stay empty. A trackId that was read still
                        // yields an item, e.g. with an empty icon.
                        try
                        {
                            trackId = o["ios_track_id"].Value<long>();
                            iOSIcon = o["ios_icon"].Value<string>();
                            iOSTrackUrl = o["ios_track_view_url"].Value<string>();
                            iOSBundleId = o["ios_bundle_id"].Value<string>();
                            iOSName = o["ios_name"].Value<string>();
                            android_icon = o["android_icon"].Value<string>();
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine("geturlInof failed:", ex);
                        }

                        // A track id of zero, whether literal or left at its default because the
                        // read failed, means no match.
                        if (trackId != 0)
                        {
                            result = new transApp();
                            result.android_appid = packageName;
                            result.android_appname = appname;
                            result.android_appicon = android_icon;
                            result.appid = iOSBundleId;
                            result.name = iOSName;
                            result.iconurl = iOSIcon;
                            result.trackid = trackId;
                            result.downurl = iOSTrackUrl;
                        }
                    }
                }
                else
                {
                    Loger.WriteLine("Request app "+appname+" info failed: " + strResult, LogLevel.LOG_LEV_ERROR);
                }
            }

            return result;
        }
    }
}

/*
 * Maps Android apps to iOS apps and sends the resulting list to a companion app on the device
 * through AppGuardService. OnWork runs the steps in order: wait until the companion app is
 * installed, wait until it answers a connection, resolve each Android package through a local
 * SQLite cache or a configurable web request, then send a single AddApplications request with all
 * matches. Matches are keyed by iOS bundle id in dicAppList. Unmatched apps collect in
 * failedAppList and reach syncAppFailed only after an upload attempt. Both waits loop until they
 * succeed or CanContinue turns false.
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
    internal class AppTransferGuardTask : AsyncTask
    {
        private const string GuardApp = "com.syromex.mobilegoforios";
        private IOSDevice device;
        private List<IDeviceAppItem> androidAPPlist;
        private string localDbPath;
        /// <summary>
        /// Matched iOS apps keyed by bundle id; two Android packages that map to the same iOS app
        /// leave one entry, the later one.
        /// </summary>
        private Dictionary<string, iOSAppItem> dicAppList;
        /// <summary>
        /// Created once in the constructor and shared by every iOSAppItem built in
        /// AndroidAppsToiOSApps.
        /// </summary>
        private AppManager appmanager;
        /// <summary>
        /// Created on first use by ConnectGuardApp and reused by UploadAppGuard; if it is still
        /// null, UploadAppGuard reports failure.
        /// </summary>
        private AppGuardService guardService;
        private List<IDeviceAppItem> failedAppList;
        private SyncAppListHandle syncAppFailed;

        public AppTransferGuardTask(IOSDevice device, List<IDeviceAppItem> androidAPPlist, SyncAppListHandle syncAppFailed,
            SyncCompletedHandler completed, object userstate)
            : base(completed, userstate)
        {
            this.syncAppFailed = syncAppFailed;
            this.device = device;
            localDbPath = ZALRELIN.Configuration.BaseConfig.Instance.Drivers.AppListTransDBPath;
            this.androidAPPlist = androidAPPlist;
            appmanager = new AppManager(device);
            dicAppList = new Dictionary<string, iOSAppItem>();
            dicAppList.Clear();
            failedAppList = new List<IDeviceAppItem>();
            failedAppList.Clear();
        }

        /// <summary>
        /// Each step gates the next. Cancellation, a failed connection, an empty input list or an
        /// empty match set returns false, and in those cases syncAppFailed is not raised.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            AppInstallReady();
            if (this.CanContinue == true)
            {
                if (ConnectGuardApp() == AppGuardErrorCode.Success)
                {
                    if (AndroidAppsToiOSApps() == true)
                    {
                        // AndroidAppsToiOSApps returns true even when nothing matched, so this
                        // check is what fails a run in which every lookup missed.
                        if (dicAppList == null || dicAppList.Count <= 0)
                        {
                            return false;
                        }
                        bool result = UploadAppGuard();


                        if (syncAppFailed != null)
                            syncAppFailed(null, new SyncAppListEventArgs(failedAppList));

                        return result;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Polls the device connection until the companion app reports as installed or the task can
        /// no longer continue, reporting a step on each pass. It returns nothing, so OnWork checks
        /// CanContinue again afterwards.
        /// </summary>
        private void AppInstallReady()
        {
            Loger.WriteLine("Begin App Ready", LogLevel.LOG_LEV_ERROR);
            string version = string.Empty;

            // The cast throws InvalidCastException if the device connection is not an
            // IOSUSBConnection.
            IOSUSBConnection iOSUSBConnection = (IOSUSBConnection)device.Connection;
            do
            {
                if (iOSUSBConnection.IsAppInstalled(CustomContentTypes.iOSGuard, ref version))
                {
                    Loger.WriteLine("App Guard is Installed!", LogLevel.LOG_LEV_ERROR);
                    OnStepChanged("InstalledTunesGoiOSGuard", 0, TaskCompletedStatus.FAILED);
                    break;
                }
                else
                {
                    Loger.WriteLine("App Guard is not Installed!", LogLevel.LOG_LEV_ERROR);
                    OnStepChanged("NoInstallTunesGoiOSGuard", 0, TaskCompletedStatus.FAILED);
                }
            } while (this.CanContinue);
            Loger.WriteLine("End App Ready", LogLevel.LOG_LEV_ERROR);
        }

        /// <summary>
        /// Loops until the service answers or the task stops, and returns the last code seen; the
        /// service object is created on the first pass and kept in guardService.
        /// </summary>
        private AppGuardErrorCode ConnectGuardApp()
        {
            Loger.WriteLine("Start App Run ", LogLevel.LOG_LEV_ERROR);
            AppGuardErrorCode code = AppGuardErrorCode.ApplicationIsProtocal;

            do
            {
                if (guardService == null)
                {
                    guardService = new AppGuardService(device.BaseDevice.Id);
                }
                // When the add query succeeds, only a Success connect ends the loop. When the
                // query fails, a connect returning Success or either of the two app-list codes
                // also ends it.
                code = guardService.QueryAddApplications();
                if (code == AppGuardErrorCode.Success)
                {
                    code = guardService.Connect(QueryType.AddApplications);
                    if (code == AppGuardErrorCode.Success)
                    {
                        Loger.WriteLine("App is running ", LogLevel.LOG_LEV_ERROR);
                        OnStepChanged("ConnectedTunesGoiOSGuard", TaskStep.None, TaskCompletedStatus.SUCCESS);
                        break;
                    }
                }
                else
                {
                    code = guardService.Connect(QueryType.AddApplications);
                    // Any other code reports the app as not running, and the loop tries again.
                    if ((code != AppGuardErrorCode.Success) && (code != AppGuardErrorCode.AppGuardMobileGoAddApps) && (code != AppGuardErrorCode.AppGuardMobileGoRemoveApps))
                    {
                        Loger.WriteLine("App is not running ", LogLevel.LOG_LEV_ERROR);
                        OnStepChanged("NoStartTunesGoiOSGuard", TaskStep.None, TaskCompletedStatus.FAILED);
                    }
                    else
                    {
                        Loger.WriteLine("App is running ", LogLevel.LOG_LEV_ERROR);
                        OnStepChanged("ConnectedTunesGoiOSGuard", TaskStep.None, TaskCompletedStatus.SUCCESS);
                        break;
                    }
                }
            } while (this.CanContinue);
            Loger.WriteLine("End App Run", LogLevel.LOG_LEV_INFO);
            return code;
        }

        private void downloadAppListDB()
        {
            Loger.WriteLine("Start download applist db=============", LogLevel.LOG_LEV_ERROR);
            HttpHelper.HttpDownloadFile(ZALRELIN.Configuration.BaseConfig.Instance.Drivers.AppListTransUrl, localDbPath);
        }

        /// <summary>
        /// Returns false only for a null or empty input list; otherwise it returns true, however
        /// many apps matched.
        /// </summary>
        private bool AndroidAppsToiOSApps()
        {
            if (androidAPPlist != null && androidAPPlist.Count > 0)
            {
                SqliteHelper helper = null;
                // When the cache file is missing it is downloaded; if no file appears, helper
                // stays null, so every app goes to the web request and nothing is cached.
                if (File.Exists(localDbPath))
                {
                    helper = new SqliteHelper(localDbPath);
                }
                else
                {
                    downloadAppListDB();
                    if (File.Exists(localDbPath))
                        helper = new SqliteHelper(localDbPath);
                }

                // The column aliases match the transApp field names; rows are chosen by exact
                // Android package name.
                string sql = "select ios_name as name, ios_bundle_id as appid, ios_track_view_url as downurl, ios_track_id as trackid, ios_icon as iconurl, android_name as android_appname, android_package_name as android_appid, android_icon as android_appicon  from apps where android_package_name = @packagename";
                foreach (IDeviceAppItem app in androidAPPlist)
                {
                    // Apps without a display name or package name are skipped and are not counted
                    // as failed.
                    if (string.IsNullOrEmpty(app.DisplayName) || string.IsNullOrEmpty(app.PackageName))
                        continue;

                    transApp trans = null;
                    if (helper != null)
                        trans = helper.ExecuteDataItem<transApp>(sql, new System.Data.SQLite.SQLiteParameter("@packagename", app.PackageName));

                    // A request exception is not caught here, so it propagates out of this method
                    // and out of OnWork.
                    if(trans == null)
                    {
                        trans = RequestAppInfo(app.DisplayName, app.PackageName);
                        if (trans != null)
                            InsterLocalDb(helper, trans);
                    }
                    if (trans != null)
                    {
                        iOSAppItem item = new iOSAppItem(appmanager, trans.name, trans.appid, trans.iconurl, trans.trackid); 
                        // Uses the indexer rather than Add, so a repeated bundle id replaces the
                        // earlier item instead of throwing; e.g. two packages mapping to one
                        // bundle id give a Count of 1.
                        dicAppList[trans.appid] = item;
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
                return true;
            }

            return false;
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
        /// The endpoint template comes from the APPINFO_URL setting, with a local default; {0}
        /// receives the escaped app name and {1} the escaped package name, e.g. "My App" becomes
        /// My%20App.
        /// </summary>
        private transApp RequestAppInfo(string appname, string packageName)
        {
            string urlexample = AppSettings.Get("APPINFO_URL", "http://127.0.0.1:8080/mt/v1/app/get-ios-info?app_name={0}&package_name={1}");
            transApp result = null;
            string url = string.Format(urlexample, Uri.EscapeDataString(appname), Uri.EscapeDataString(packageName));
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
                        // yields an item with blank fields.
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
                    Loger.WriteLine("Request app " + appname + " info failed: " + strResult, LogLevel.LOG_LEV_ERROR);
                }
            }

            return result;
        }


        /// <summary>
        /// Reconnects before sending and returns true only when the AddApplications request returns
        /// Success. A missing service or a failed reconnect keeps the initial non-success code, so
        /// the result is false and no step is reported.
        /// </summary>
        private bool UploadAppGuard()
        {
            AppGuardErrorCode result = AppGuardErrorCode.ApplicationIsProtocal;
            if(this.guardService != null)
            {
                
                if (guardService.Connect(QueryType.AddApplications) == AppGuardErrorCode.Success)
                {
                    NSDictionary outdat;
                    // Only the returned code decides the outcome; the reply dictionary in outdat
                    // is not read.
                    result = guardService.Request(CreateUploadCMD(), "AddApplications", out outdat, 2000);

                    if (result == AppGuardErrorCode.Success)
                    {
                        Loger.WriteLine("Upload transfer app success", LogLevel.LOG_LEV_ERROR);

                        OnStepChanged("AddApplications", TaskStep.None, TaskCompletedStatus.SUCCESS);
                    }
                    else
                    {
                        Loger.WriteLine("Upload transfer app failed", LogLevel.LOG_LEV_ERROR);

                        OnStepChanged("AddApplications", TaskStep.None, TaskCompletedStatus.FAILED);
                    }
                }
            }
            else
            {
                Loger.WriteLine("Update App file failed", LogLevel.LOG_LEV_WARN);
            }
            return (result == AppGuardErrorCode.Success);
        }

        /// <summary>
        /// Builds the request with Request and Count at the top level, plus Applications mapping
        /// each item's PackageName to appName, bundle_id, icon and track_id. It returns null for an
        /// empty dictionary, a case OnWork already excludes.
        /// </summary>
        private NSDictionary CreateUploadCMD()
        {
            NSDictionary result = new NSDictionary();

            if (dicAppList != null && dicAppList.Count > 0)
            {

                NSDictionary dicApplications = new NSDictionary();
                result.Add("Request", "AddApplications");
                // Count is the number of distinct bundle ids, e.g. three Android apps that map to
                // two iOS apps send 2.
                result.Add("Count", dicAppList.Count);
                result.Add("Applications", dicApplications);

                foreach (var iter in dicAppList)
                {
                    NSDictionary dic = new NSDictionary();
                    dicApplications.Add(iter.Value.PackageName, dic);

                    dic.Add("appName", iter.Value.DisplayName);
                    dic.Add("bundle_id", iter.Value.PackageName);
                    dic.Add("icon", iter.Value.IconUrl);
                    //添加iTunesID
                    dic.Add("track_id", iter.Value.TrackId);
                }
            }
            else
            {
                result = null;
            }

            return result;
        }
    }
}

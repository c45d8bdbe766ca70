using System.IO;

namespace ZALRELIN.Configuration
{
    /// <summary>
    /// Data the app downloads: the app-list transfer database (where it comes from, setting
    /// APPLIST_URL, by default a server on this machine; and where it is kept, setting
    /// APPLIST_DB).
    /// </summary>
    public class DriversConfig
    {
        private readonly string appListTransUrl;
        private readonly string appListTransDBPath;

        public DriversConfig(string appDataPath)
        {
            this.appListTransUrl = AppSettings.Get("APPLIST_URL", "http://127.0.0.1:8080/apptrans/applist.db");
            this.appListTransDBPath = AppSettings.Get("APPLIST_DB", Path.Combine(appDataPath, "AppListTrans.db"));
        }

        /// <summary>Address the app-list transfer database is downloaded from.</summary>
        public string AppListTransUrl
        {
            get { return appListTransUrl; }
        }

        /// <summary>Local file of the app-list transfer database.</summary>
        public string AppListTransDBPath
        {
            get { return appListTransDBPath; }
        }
    }
}

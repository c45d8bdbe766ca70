using System;
using System.IO;

namespace ZALRELIN.Configuration
{
    /// <summary>
    /// Configuration of the app: its data folder (setting APPDATA, by default "ZALRELIN" in the
    /// user's local application data), its resources folder (setting RESOURCES, by default
    /// "Resources" beside the program), and the working folders and downloads below the data
    /// folder. Read once, on first use.
    /// </summary>
    public class BaseConfig
    {
        private static readonly object syncRoot = new object();
        private static BaseConfig instance;

        private readonly WorkingDirectoryConfig workingDirectory;
        private readonly DriversConfig drivers;

        private BaseConfig()
        {
            string appData = MyAppDataPath;
            this.workingDirectory = new WorkingDirectoryConfig(appData);
            this.drivers = new DriversConfig(appData);
        }

        /// <summary>The configuration of this process.</summary>
        public static BaseConfig Instance
        {
            get
            {
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = new BaseConfig();
                    return instance;
                }
            }
        }

        /// <summary>
        /// The app's data folder. Without the setting it is "ZALRELIN" in the user's local
        /// application data folder, or in the user's profile when the system names none.
        /// </summary>
        public static string MyAppDataPath
        {
            get
            {
                string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(root))
                    root = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                if (string.IsNullOrEmpty(root))
                    root = Path.GetTempPath();
                return AppSettings.Get("APPDATA", Path.Combine(root, "ZALRELIN"));
            }
        }

        /// <summary>The folder of the files shipped with the app (e.g. an empty media library).</summary>
        public static string AppResourcesPath
        {
            get { return AppSettings.Get("RESOURCES", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources")); }
        }

        /// <summary>Folder of the log files (setting LOG_DIR; by default "Logs" in the data folder).</summary>
        public static string LogPath
        {
            get { return AppSettings.Get("LOG_DIR", Path.Combine(MyAppDataPath, "Logs")); }
        }

        /// <summary>The local folders the device layer works in.</summary>
        public WorkingDirectoryConfig WorkingDirectory
        {
            get { return workingDirectory; }
        }

        /// <summary>Data the app downloads.</summary>
        public DriversConfig Drivers
        {
            get { return drivers; }
        }
    }
}

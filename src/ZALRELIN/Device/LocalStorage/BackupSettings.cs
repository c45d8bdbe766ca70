using System.IO;

using ZALRELIN.Configuration;

namespace ZALRELIN.Device.LocalStorage
{
    /// <summary>
    /// Where device backups are kept on this computer: one folder per device (named by its
    /// unique id) under <see cref="RootPath"/>.
    /// </summary>
    public static class BackupSettings
    {
        public static string RootPath
        {
            get { return Path.Combine(BaseConfig.MyAppDataPath, "MobileBackup"); }
        }
    }
}

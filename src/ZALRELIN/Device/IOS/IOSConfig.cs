/*
 * Reads the iOS cache directory from the base configuration the first time LocalTempPath is used,
 * creates that directory if it is missing, and exposes its path as LocalTempPath.
 */
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    internal static class IOSConfig
    {
        static IOSConfig()
        {
            LocalTempPath = ZALRELIN.Configuration.BaseConfig.Instance.WorkingDirectory.iOSCachePath;
            if (!System.IO.Directory.Exists(LocalTempPath))
            { System.IO.Directory.CreateDirectory(LocalTempPath); }
        }

        public static readonly string LocalTempPath;
    }
}

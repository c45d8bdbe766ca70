/*
 * Builds WhatsApp message database objects and maps WhatsApp media paths on the device to files
 * inside a local backup. A media path is turned into a backup file id within the WhatsApp shared
 * app group domain. It is then resolved to a file under the local backup root.
 */
namespace ZALRELIN.Device.IOS.Whatsapp
{
    using System;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;

    /// <summary>
    /// 提供 whatsapp app 相关文件操作定义。
    /// </summary>
    static class WhatsappUtils
    {
        private const string WHATSAPPDB_FILENAME = "7c7fba66680ef796b916b067077cc246adacf01d";
        private const string AppGroupId = "group.net.whatsapp.WhatsApp.shared";

        /// <summary>
        /// Passes true for the database check flag.
        /// </summary>
        public static IWhatsappMsgDB GetWhatsappDB(AMDevice device, string smsdbPath)
        {
            return GetWhatsappDB(device, smsdbPath, true);
        }

        public static IWhatsappMsgDB GetWhatsappDB(AMDevice device, string dbPath, bool needCheckCreateDB)
        {
            Version v = device.Info.ProductVersion;
            // The device's iOS version is handed to WhatsappMsgDB along with the path.
            return new WhatsappMsgDB(dbPath, v, needCheckCreateDB);
        }

        /// <summary>
        /// "/Media/a.jpg" loses its leading slash, gains the "Message/" prefix, and becomes
        /// "Message/Media/a.jpg", which is hashed with the group domain and joined to
        /// localRootPath. Paths that end up outside Message/Media return an empty string.
        /// </summary>
        public static string DevicePathToLocalPath(AMDevice device, string localRootPath, string devicePath)
        {
            string localPath = string.Empty;
            if (!string.IsNullOrEmpty(devicePath))
            {
                string groupId = "AppDomainGroup-" + AppGroupId;
                if (devicePath.StartsWith(@"/"))
                {
                    devicePath = devicePath.Substring(1);
                }

                if (devicePath.StartsWith("Media/"))
                {
                    devicePath = System.IO.UnixPath.Combine("Message", devicePath);
                }

                if (devicePath.StartsWith("Message/Media/"))
                {
                    string fileid = BackupService.GetBackupFileId(groupId, devicePath);
                    localPath = System.IO.UnixPath.Combine(localRootPath, device.GetBackupFilePath(fileid));
                }
            }
            return localPath;
        }
    }
}

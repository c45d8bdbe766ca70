/*
 * Exposes a connected iOS device's backup folder as backup storage: the folder is the configured
 * default iOS backup folder plus the device UDID, and the identity properties read straight from
 * the device info. File IDs come from BackupService and are turned into paths inside that folder,
 * with a nested layout from version 10 and one fixed ID sent to a temporary Photos.sqlite instead.
 */
using System;
using System.IO;
using ZALRELIN.Device.Base;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.IOS.Protocols
{
    internal class DeviceBackupStore : IIOSBackupStorage
    {
        private IOSDevice device;
        private MutableDirectoryInfo dirInfo;
        private bool isIOS10 = false;
        private Int32 thumbnailFormatKey;

        public DeviceBackupStore(IOSDevice device)
        {
            this.device = device;
            this.isIOS10 = device.BaseDevice.Info.ProductVersion.Major >= 10;
            this.dirInfo = new MutableDirectoryInfo(Path.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, device.BaseDevice.UDID));
        }

        #region IIOSBackupStorage 成员

        public string FullName
        {
            get { return this.dirInfo.FullName; }
        }

        public string UniqueDeviceID
        {
            get { return this.device.BaseDevice.UDID; }
        }

        public string Name
        {
            get { return this.device.BaseDevice.Info.DisplayName; }
        }

        public Version ProductVersion
        {
            get { return this.device.BaseDevice.Info.ProductVersion; }
        }

        public string ProductType
        {
            get { return this.device.BaseDevice.Info.ProductType; }
        }

        public string Model
        {
            get { return this.device.BaseDevice.Info.Model; }
        }

        public string SerialNumber
        {
            get { return this.device.BaseDevice.Info.SerialNumber; }
        }

        public string GetBackupFileId(string domain, string relativePath)
        {
            return BackupService.GetBackupFileId(domain,relativePath);
        }

        public string GetBackupFilePath(string fileId)
        {
            // This one ID bypasses the backup folder and maps to Photos.sqlite under the temp
            // path's device-specific Photo folder.
            if (fileId != null && fileId == "12b144c0bd44f2b3dffd9186d3f9c05b917cee25")
            {
                return Path.Combine(IOSConfig.LocalTempPath, UniqueDeviceID, "Photo", "Photos.sqlite");
            }
            var path = "";
            // From version 10, IDs longer than 20 characters sit in a subfolder named after their
            // first two characters; shorter or empty IDs, and every ID on older devices, sit at
            // the folder root. Example: a 40-character ID starting "ab" becomes <folder>/ab/<id>.
            if (isIOS10 && !string.IsNullOrEmpty(fileId) && fileId.Length > 20)
            {
                path = Path.Combine(this.dirInfo.FullName, fileId.Substring(0, 2), fileId);
            }
            else
            {
                path = Path.Combine(this.dirInfo.FullName, fileId);
            }
            return path;
        }

        public IMutableFileInfo GetBackupFile(string fileId)
        {
            return new MutableFileInfo(GetBackupFilePath(fileId));
        }

        public IBackupManifestDB GetManifestDB()
        {
            return BackupManifestDB.GetManifestDB(this.device.BaseDevice, this.dirInfo, false);
        }

        public int ThumbnailFormatKey
        {
            get
            {
                // Zero marks "not yet computed", so the helper runs on first read and the result
                // is cached; a helper result of 0 makes every read compute it again.
                if (thumbnailFormatKey == 0)
                {
                    thumbnailFormatKey = IIOSBackupStorageHelper.GetThumbnailFormatKey(this);
                }
                return thumbnailFormatKey;
            }
        }
        #endregion
    }
}

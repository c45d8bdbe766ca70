/*
 * Static helpers for SMS database and attachment paths. They pick the ISMSDB class by iOS major
 * version, build the local backup paths, and create unique local attachment and preview file names
 * with matching device paths. They also map device paths either to upload paths or to hashed
 * backup file locations. Device paths sit under /var/mobile/Library/SMS. Backup lookups hash a
 * MediaDomain-relative path with BackupService.GetBackupFileId, then try a flat layout and,
 * failing that, a two-character subfolder layout.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Serialization;
using System.Security.Cryptography;
using System.Diagnostics;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.SMS
{
    /// <summary>此类包含了一系列和短信相关的方法。静态类。</summary>
    internal static partial class SMSUtils
    {
        #region 变量

        /// <summary>
        /// Default backup file name passed to device.GetBackupFilePath to find the database inside
        /// the per-UDID backup folder.
        /// </summary>
        private const string SMSDB_FILENAME = @"3d0d7e5fb2ce288813306e4d4636395e047a3d28";
        /// <summary>
        /// Root prefix for upload destinations; the four constants below are this prefix followed
        /// by a Library/SMS path.
        /// </summary>
        public const string UploadMediaMobileRoot = "/../";
        public const string UPLOADSMSDBPATH = UploadMediaMobileRoot +"Library/SMS/sms.db";
        public const string UPLOADSMSDBSHMPATH = UploadMediaMobileRoot + "Library/SMS/sms.db-shm";
        public const string UPLOADSMSDBWALPATH = UploadMediaMobileRoot + "Library/SMS/sms.db-wal";
        public const string UPLOADSMSALERTPATH =  UploadMediaMobileRoot + "Library/SMS/EmergencyAlerts/PriorAlerts.plist";
        // 附件预览图文件名的扩展名(区分发送和接收)
        private const string previewLeft = "-preview-left.jpg";
        private const string previewRight = "-preview-right.jpg";
        // 附件预览图文件名的扩展名(区分发送和接收)
        private const string preview2xLeft = "-preview_v2-l@2x~iphone.png";
        private const string preview2xRight = "-preview_v2-r@2x~iphone.png";
        private const string preview1xExtension = "jpg";
        private const string preview2xExtension = "png";
        #endregion

        #region 从 SMS DB 中读取记录

        /// <summary>从 SMS 数据库中读取附件记录列表。</summary>
        /// <param name="device">苹果设备。</param>
        /// <param name="smsdbPath">短信数据库的路径。</param>
        public static ISMSDB GetSMSDB(AMDevice device, string smsdbPath)
        {
            // Defaults needCheckCreateDB to true; the write path in SaveSmsTask uses this
            // overload.
            return GetSMSDB(device, smsdbPath, true);
        }

        /// <summary>从 SMS 数据库中读取附件记录列表。</summary>
        /// <param name="device">苹果设备。</param>
        /// <param name="smsdbPath">短信数据库的路径。</param>
        /// <param name="needCheckCreateDB">是否检查crate table。</param>
        public static ISMSDB GetSMSDB(AMDevice device, string smsdbPath, bool needCheckCreateDB)
        {
            ISMSDB ret;
            Version ver = device.Info.ProductVersion;
            // Example: version 7.1 gives SMSDB6 with the device phone number, 5.0 gives SMSDB5,
            // and 4.3 gives SMSDB4, which receives no needCheckCreateDB flag.
            if (ver.Major >= 6)
            {
                ret = new SMSDB6(smsdbPath, ver, needCheckCreateDB, device.Info.PhoneNumber);
            }
            else if (ver.Major == 5)
            {
                ret = new SMSDB5(smsdbPath, ver, needCheckCreateDB);
            }
            else
            {
                ret = new SMSDB4(smsdbPath, ver);
            }
            return ret;
        }

        /// <summary>初始化 短信 相关的路径。</summary>
        /// <param name="device">设备对象。</param>
        /// <param name="sourceName">临时输出目录的子目录名。</param>
        /// <param name="smsTempDir">输出：设备文件下载到电脑上的临时目录。</param>
        /// <param name="smsRootPath">输出：设备上文件系统的 “/ var / ”目录。</param>
        /// <param name="smsDBPath">输出：SMS Core DB 的路径。</param>
        public static void InitSmsPath(AMDevice device, string sourceName, out string smsTempDir, out string smsRootPath, out string smsDBPath)
        {
            // 将 SMS Core DB 的默认名替换成真正的名字。
            smsTempDir = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder,
                device.UDID);

            // The root and temp outputs are the same per-UDID backup folder.
            smsRootPath = smsTempDir;

            smsDBPath = PathUtils.Combine(smsTempDir, device.GetBackupFilePath(SMSDB_FILENAME));
        }

        /// <summary>获取彩信附件的路径。</summary>
        public static string GetSmsAttachmentPath(AMDevice device, SmsItem smsItem, string fileName,
            out string relDevicePath, out string previewPath, out string locpreviewPath)
        {
            string localPath = string.Empty;
            locpreviewPath = string.Empty;	// 附件预览图地址（缩略图）
            previewPath = string.Empty;	// 附件预览图地址（缩略图）
            relDevicePath = string.Empty;
            try
            {
                // Invalid file-name characters become '_' before the extension is taken.
                fileName = PathUtils.ReplaceFileNameInvalidChars(fileName, '_');

                string dirPath = PathUtils.Combine(IOSConfig.LocalTempPath, device.UDID, "UserDatabases", "SMS", "Attachments");

                // 创建附件文件存储目录
                dirPath = PathUtils.Combine(dirPath, smsItem.Guid);
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
            
                // 创建附件文件存储路径
                string fileWithoutExt = UnixPath.GetFileNameWithoutExtension(fileName);
                string extension = UnixPath.GetExtensionWithoutDot(fileName);
                string finalFileName = fileName;
                // The original base name is discarded for a random one; only the extension
                // survives, cut to at most 10 characters. Example: "photo.jpeg" becomes
                // "<random>.jpeg".
                fileWithoutExt = IOSUtils.GetRandomFileName();
                if (extension.Length > 10) 
                    extension = extension.Substring(0,10);
                finalFileName = fileWithoutExt + "." + extension;
                localPath = Path.Combine(dirPath, finalFileName);
                int spin=0;
                // Each collision appends to the already-extended name. Example: "ab.jpg" exists,
                // so the next try is "ab(1).jpg"; if that exists too, the next is "ab(1)(2).jpg".
                while (File.Exists(localPath))
                {
                    spin++;
                    fileWithoutExt = string.Format(NumberFormatInfo.InvariantInfo, "{0}({1})", fileWithoutExt, spin);
                    finalFileName = fileWithoutExt + "." + extension;
                    localPath = Path.Combine(dirPath, finalFileName);
                }

                // 创建附件预览文件名
                string previewFileName;
                // Received messages get the left-side preview name and all others the right-side
                // one.
                if (smsItem.SendState == SmsSendState.Received)
                {
                    previewFileName = fileWithoutExt + preview2xLeft;
                }
                else
                {
                    previewFileName = fileWithoutExt + preview2xRight;
                }
                // Built from the final base name, so the preview stays paired with the attachment
                // after any collision suffix.
                locpreviewPath = PathUtils.Combine(dirPath, previewFileName);
            
                //预览图Path
                previewPath = UnixPath.Combine(UnixPath.Combine("/var/mobile/Library/SMS/Attachments/", smsItem.Guid), previewFileName);
                relDevicePath = UnixPath.Combine(UnixPath.Combine("/var/mobile/Library/SMS/Attachments/", smsItem.Guid), finalFileName);
            }
            catch (Exception ex)
            {
				// On any exception the inputs are traced and the method returns what localPath
				// held then, which is empty if the failure came before the local path was built.
				Trace.WriteLine(string.Format("LocalTempPath:{0}", IOSConfig.LocalTempPath));
				Trace.WriteLine(string.Format("device.UDID:{0}", device.UDID));
				Trace.WriteLine(string.Format("smsItem.Guid:{0}", smsItem.Guid));
				Trace.WriteLine(string.Format("fileName:{0}", fileName));
				Loger.WriteLine("GetSmsAttachmentPath :", ex);
            }

            return localPath;
        }

        /// <summary>获取彩信附件的路径。</summary>
        public static string GetMMSAttachmentPath(AMDevice device, SmsItem smsItem, Attachment attachment, 
            string fileName,
            out string relDevicePath, out string previewPath, 
            out string locpreviewPath)
        {
            int legacyId = smsItem.Id;
            int attachmentIndex = attachment.Index;
            // 创建附件路径
            string dirPath = PathUtils.Combine(IOSConfig.LocalTempPath, device.UDID,
                "SMS", "Parts");
            // Example: ThreadId 300 & 0xFF = 44 gives folder "2c", and legacyId 37 & 0x0f = 5
            // gives subfolder "05".
            dirPath = PathUtils.Combine(dirPath,
                string.Format(NumberFormatInfo.InvariantInfo, "{0:x2}", smsItem.ThreadId & 0xFF));
            string legacyStr = string.Format(NumberFormatInfo.InvariantInfo, "{0:d2}", legacyId & 0x0f);
            dirPath = PathUtils.Combine(dirPath, legacyStr);
            
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            // 创建附件文件名
            string extension = UnixPath.GetExtensionWithoutDot(fileName);
            // Example: legacyId 37 and attachment index 2 with extension "jpg" give "37-2.jpg".
            fileName = string.Format(NumberFormatInfo.InvariantInfo,"{0}-{1}.{2}", legacyId, attachmentIndex, extension);
            // Display name is random: Next(9999) yields 0 to 9998, zero-padded to four digits,
            // e.g. "IMG_0042.jpg". The Random is seeded from a new Guid's hash on each call.
            attachment.FileName = string.Format(NumberFormatInfo.InvariantInfo, "IMG_{0:d4}.{1}", new Random(Guid.NewGuid().GetHashCode()).Next(9999), extension);
            attachment.Extension = extension;
            
            // 创建附件预览文件名
            string previewFileName = string.Format(NumberFormatInfo.InvariantInfo, "{0}-{1}-preview", legacyId, attachmentIndex);

            // 0、附件真实本地路径
            string localPath = PathUtils.Combine(dirPath, fileName);

            // 1、附件预览图本地路径
            locpreviewPath = PathUtils.Combine(dirPath, previewFileName);

            // 2、附件预览图设备路径
            previewPath = UnixPath.Combine("/var/mobile/Library/SMS/Attachments/", previewFileName);

            // 3、附件真实设备路径
            
            relDevicePath = UnixPath.Combine("/var/mobile/Library/SMS/Attachments/", fileName);

            return localPath;
        }

        /// <summary>
        /// 设备路径转换为ServcePath；/var/mobile
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string RootPathToMobilePath(string path)
        {
            // The prefix check ignores case. Paths without the prefix, such as "/private/x", are
            // returned unchanged.
            if (path.StartsWith("/var/mobile/", StringComparison.InvariantCultureIgnoreCase))
            {
                return UnixPath.Combine(UploadMediaMobileRoot, path.Substring("/var/mobile/".Length));
            }
            return path;            
        }
        /// <summary>
        /// 设备路径转换为本地路径；假设设备路径路径为MMS，払返回EMPTY
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool DevicePathToLocalPath(string localRootPath, string path, bool useHashFileName, bool isReceive, out string localPath, out string previewPath, out string extension, out bool needFlipPreview)
        {
            needFlipPreview = false;
            // regPath, with invalid path characters replaced by spaces, supplies the extension and
            // the preview name. The main file ID is hashed from the unmodified path.
            string regPath = PathUtils.ReplacePathInvalidChars(path, ' ');
            extension = UnixPath.GetExtensionWithoutDot(regPath);
            if (path.StartsWith("/var/mobile/Library/SMS/"))
            {
                {
                    // The ID hashes the path with /var/mobile/ removed, under MediaDomain. If no
                    // file sits at the flat location, the path switches to the subfolder named by
                    // the ID's first two characters, without checking that one.
                    string backupFileID = BackupService.GetBackupFileId("MediaDomain", path.Replace("/var/mobile/", ""));
                    localPath = PathUtils.Combine(localRootPath, backupFileID);
                    if (!File.Exists(localPath))
                    {
                        localPath = PathUtils.Combine(localRootPath, backupFileID.Substring(0, 2), backupFileID);
                    }
                }
                {
                    string previewExtensionLeft, previewExtensionRight;
                    previewExtensionLeft = preview2xLeft;
                    previewExtensionRight = preview2xRight;
                    string previewExtension;
                    if (isReceive)
                    {
                        previewExtension = previewExtensionLeft;
                    }
                    else
                    {
                        previewExtension = previewExtensionRight;
                    }
                    // Strips ".ext" and appends the suffix. Example: received
                    // ".../Attachments/ab/x.jpg" becomes
                    // ".../Attachments/ab/x-preview_v2-l@2x~iphone.png".
                    string previewRelativePath = regPath.Remove(regPath.Length - extension.Length - 1) + previewExtension;
                    string backupFileID = BackupService.GetBackupFileId("MediaDomain", previewRelativePath.Replace("/var/mobile/", ""));
                    previewPath = PathUtils.Combine(localRootPath, backupFileID);
                    if (!File.Exists(previewPath))
                    {
                        previewPath = PathUtils.Combine(localRootPath, backupFileID.Substring(0, 2), backupFileID);
                    }
                    // If neither 2x location exists, the 1x name is tried the same way.
                    // needFlipPreview becomes true only for a received message that reaches this
                    // fallback.
                    if (!File.Exists(previewPath))
                    {
                        if (isReceive)
                        {
                            needFlipPreview = true;
                            previewExtension = previewLeft;
                        }
                        else
                        {
                            previewExtension = previewRight;
                        }
                        previewRelativePath = regPath.Remove(regPath.Length - extension.Length - 1) + previewExtension;
                        backupFileID = BackupService.GetBackupFileId("MediaDomain", previewRelativePath.Replace("/var/mobile/", ""));
                        previewPath = PathUtils.Combine(localRootPath, backupFileID);
                        if (!File.Exists(previewPath))
                        {
                            previewPath = PathUtils.Combine(localRootPath, backupFileID.Substring(0, 2), backupFileID);
                        }
                    }
                }
                // Returns true for any SMS path, even when none of the computed files exists.
                return true;
            }

            localPath = "";
            previewPath = "";
            return false;
        }
        #endregion
    }
}

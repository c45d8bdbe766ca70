/*
 * Pushes app document files back to the device by building a restore list and running a
 * backup-style restore. OnWork walks every domain and file, maps each file to its device path
 * relative to its domain, and chooses whether it goes as a real file or as a symlink entry.
 * UploadFilesByBackup then builds the backup database from that list in a per-device work folder.
 * Unless the device is in restore mode, it then runs a restore from that database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Device = ZALRELIN.Device;
using ZALRELIN.Device.IOS.WeChat;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Medias;

namespace ZALRELIN.Device.IOS.WeChat
{
    internal class SaveWeChatAppDomainTask : SyncItemAsyncTask
    {
        private WeChatAppDocDomainList appFilesList = null;
        /// <summary>
        /// Filled by OnWork and handed to the build task in UploadFilesByBackup.
        /// </summary>
        private List<RestoreFiles> restorelist = null;

        public SaveWeChatAppDomainTask(WeChatAppDocDomainList appDomains
            , SyncItemCompletedHandler itemCompleted, object userState)
            : base(
                null, null,
                null, userState, itemCompleted, null)
        {
            appFilesList = appDomains;
            restorelist = new List<RestoreFiles>();
        }
        /// <summary>
        /// With no domains or no documents the list stays empty, but the upload step still runs.
        /// </summary>
        protected override bool OnWork(object userstate)
        {
            if (appFilesList != null && appFilesList.Count > 0)
            {
                foreach (WeChatAppDocDomain item in appFilesList)
                {
                    if (item.Documents != null && item.Documents.Count > 0)
                    {
                        foreach (AppDocumentDomainFile file in item.Documents)
                        {
                            RestoreFiles rf = new RestoreFiles();
                            rf.devpath = GetRealDevPath(file.Path, item.DomainName);
                            // A file is sent as a symlink when its size is -3, it is already
                            // marked as a symlink, or no local copy exists. The FileType test runs
                            // before LocalPath is read, so for a file whose local path was never
                            // resolved it sees the earlier value; reading LocalPath may then set
                            // FileType. Symlink entries carry the domain name in place of a local
                            // path.
                            if (file.Size == -3
                                || file.FileType == MbdbFileType.Symlink
                                || string.IsNullOrEmpty(file.LocalPath)
                                || !File.Exists(file.LocalPath))
                            {
                                rf.filetype = MbdbFileType.Symlink;
                                rf.localpath = item.DomainName;
                            }
                            else
                            {
                                rf.localpath = file.LocalPath;
                                rf.filetype = MbdbFileType.File;
                            }
                            restorelist.Add(rf);
                        }
                    }
                }
            }

            return UploadFilesByBackup();

        }
        private bool UploadFilesByBackup()
        {
            bool ret = false;
            IOSDevice iosdevice = appFilesList.Owner.Device;
            AMDevice device = iosdevice.BaseDevice;
            // Both folders are keyed by the device UDID: the work folder under the temp path and
            // the restore folder under the configured restore folder.
            string path = PathUtils.Combine(IOSConfig.LocalTempPath, device.UDID);
            MutableDirectoryInfo restoreRemotePath = new MutableDirectoryInfo(PathUtils.Combine(ZALRELIN.Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, device.UDID));
            MutableDirectoryInfo workDir = new MutableDirectoryInfo(path);
            WeChatMbdbBuildTask buildtask = new WeChatMbdbBuildTask(iosdevice, workDir, restoreRemotePath,
                       restorelist, null, null);
            if (ExecuteTask(buildtask))
            {
                // In restore mode a successful build is enough; otherwise the result also depends
                // on the restore task.
                if (iosdevice.IsRestoreMode)
                {
                    ret = true;
                }
                else
                {
                    ret = ExecuteTask(
                    iosdevice.RestoreManager.GetRestoreTask(
                        restoreRemotePath, workDir, null, null));
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the part of the path after the domain name and one separator; for
        /// "A/D/Documents/f" with domain "D" this is "Documents/f". It returns an empty string when
        /// the domain is absent or nothing follows it.
        /// </summary>
        private string GetRealDevPath(string path, string domain)
        {
            string realpath = string.Empty;
            if (path.Contains(domain))
            {
                int index = path.IndexOf(domain);
                if (index >= 0 && path.Length > index + domain.Length + 1)
                {
                    realpath = path.Substring(index + domain.Length + 1);
                }
            }
            return realpath;
        }
    }

}

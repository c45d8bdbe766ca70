/*
 * Prepares a local backup folder holding the media files to restore, together with their manifest
 * entries. DoInBackGround registers fixed domain, directory and system-file entries, then one
 * entry per message file, copying file sources into the destination volume and recording each in a
 * key-to-SyncObjectInfo map. For a device already marked restored it updates the device's own
 * BackupInfoMap in place; otherwise it builds a new map and saves it as the backup index through
 * ManifestGenerator. LocalBackupFileSync is a BackupFileSync that works over local folders.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ZALRELIN.Device.LocalStorage;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device;
using ZALRELIN.Data;
using ZALRELIN.Data.Objects;
using ZALRELIN.Serialization;
using ZALRELIN.Serialization.Property;

namespace ZALRELIN.Device.IOS
{
    internal partial class AFCMobileBackupSync : TaskWorker
    {
        public const string IOS4_RootPath = "/var/mobile/";
        public const string IOS5_RootPath = "/private/var/mobile/";
        private AMDeviceImp amDevice;
        private IFSVolume fsSource;
        private IFSVolume fsDest;
        /// <summary>
        /// True for major version 10 and later. It turns on the two-character subfolder layout in
        /// ConvertPathForIOS10.
        /// </summary>
        private bool addSrcPath;
        /// <summary>
        /// Only its length is used: that many leading characters are cut from each device path in
        /// LoadMessageFiles.
        /// </summary>
        private string srcPath;
        private List<BackupMessageInfo> backupInfoList;
        /// <summary>
        /// Keyed by BackupPathUtil.GetKey of domain and relative path. AddToBackupMap keeps only
        /// entries whose destination file exists.
        /// </summary>
        private Dictionary<string, SyncObjectInfo> syncObjectInfoMap;

        public AFCMobileBackupSync(AMDeviceImp amDevice, IFSVolume sourceVolume, IFSVolume destVolume, List<BackupMessageInfo> infoList, SyncCompletedHandler handler, object userData)
            : base(handler, userData)
        {
            this.amDevice = amDevice;
            fsSource = sourceVolume;
            fsDest = destVolume;

            backupInfoList = infoList;

            addSrcPath = (amDevice.DeviceInfo.Properties.Version.Major >= 10);

            if (amDevice.DeviceInfo.Properties.Version.Major >= 5)
            {
                this.srcPath = "%DataService:IOSMediaFilesPath_5.0%";
            }
            else
            {
                this.srcPath = "%DataService:IOSMediaFilesPath_5.0%";
            }
        }

        /// <summary>
        /// Only the keys are read, by IsMatchSystemLimit.
        /// </summary>
        private static Dictionary<string, string> excludedPath = new Dictionary<string, string>
        {
            { "Library/Caches", "Library/Caches" },
            { "Library/ConfigurationProfiles","ConfigurationProfiles" },
            { "Library/ConfigurationProfiles/PublicInfo","ConfigurationProfiles/PublicInfo" },
            { "Library/Preferences", "Library/Preferences" }
        };

        protected override bool DoInBackGround(object arg)
        {
            bool result = false;

            // A restored device's existing map is updated in place, and no index file is written
            // on this branch.
            if (amDevice.IsRestored)
            {
                syncObjectInfoMap = amDevice.DeviceInfo.BackupInfoMap;
                LoadAllFolderFile();
                LoadMessageFiles();
                result = true;
            }
            else
            {
                syncObjectInfoMap = new Dictionary<string, SyncObjectInfo>();
                LoadAllFolderFile();
                LoadMessageFiles();

                IFSFileEntry indexFile = BackupPathUtil.GetIndexFile(amDevice.DeviceInfo, fsSource);

                // Saves every collected entry into the index file on the source volume and runs
                // that as a step; its result becomes the method's result.
                result = base.PerformStep(ManifestGenerator.SaveBackupIndex(indexFile, syncObjectInfoMap.Values, true));
            }
            return result;
        }

        private IFSFileEntry LoadFSFileEntry(string aspath)
        {
            string path = ConvertPathForIOS10(aspath);
            return fsDest.LoadFSFileEntry(path);
        }
        /// <summary>
        /// When enabled, keys longer than 20 characters are placed under a folder named by their
        /// first two characters. For example, a 40-character key starting "ab" becomes "ab"
        /// combined with the full key; keys of 20 characters or fewer are unchanged.
        /// </summary>
        private string ConvertPathForIOS10(string aspath)
        {
            if (addSrcPath && !string.IsNullOrEmpty(aspath))
            {
                if (aspath.Length > 20)
                {
                    return System.IO.Path.Combine(aspath.Substring(0, 2), aspath);
                }
            }
            return aspath;
        }

        private void LoadAllFolderFile()
        {
            string targetDir = "media-domain";
            AddToBackupMap(targetDir, string.Empty, null, RecordType.Domain, 16841);
            AddToBackupMap(targetDir, "itunes-folder", null, RecordType.Domain, 16841);
            AddToBackupMap(targetDir, "Documents/Downloads", null, RecordType.Directory, 16832);

            // The disklabel source is looked up but not created when missing. The two entries
            // after it are created empty first, so they always have a source to copy.
            IFSFileEntry file = fsSource.LoadFSFileEntry(StringUtil.CombinePath("backup-name", "backup-folder", "disklabel-entry"));
            AddToBackupMap(targetDir, "Library/Disklabels", file, RecordType.File, true, 33188u);

            file = fsSource.LoadFSFileEntry(StringUtil.CombinePath("backup-name", "backup-folder", "disklabel-plist-entry"));
            // Creating and closing an empty file at once gives the copy below a source.
            if (!file.Exists)
            {
                using (FSFileUtil.Create(file))
                {
                }
            }
            AddToBackupMap(targetDir, "Library/Disklabels/disklabel.plist", file, RecordType.File, true, 33188u);

            file = fsSource.LoadFSFileEntry(StringUtil.CombinePath("backup-name", "backup-folder", "system-file-entry"));
            if (!file.Exists)
            {
                using (FSFileUtil.Create(file))
                {
                }
            }
            AddToBackupMap(targetDir, "system-file-path", file, RecordType.File, true, 33188u);
        }

        private void LoadMessageFiles()
        {
            string sharedDir = "shared-domain";
            string targetDir = "media-domain";
            // These repeat the root entries from LoadAllFolderFile. For a key already in the map,
            // the entry is updated rather than added twice.
            AddToBackupMap(targetDir, string.Empty, null, RecordType.Domain, 16841);
            AddToBackupMap(targetDir, "itunes-folder", null, RecordType.Domain, 16841);
            AddToBackupMap(targetDir, "Documents/Downloads", null, RecordType.Directory, 16832);

            // The Library directory and the shared domain entries are added only when there is at
            // least one message.
            if (backupInfoList.Count > 0)
            {
                AddToBackupMap(targetDir, "Library", null, RecordType.Directory, 16832u);
                AddToBackupMap(sharedDir, string.Empty, null, RecordType.Domain, 16841);
                AddToBackupMap(sharedDir, "itunes-folder", null, RecordType.Domain, 16841);
                AddToBackupMap(sharedDir, "Documents/Downloads", null, RecordType.Directory, 16832);
                AddToBackupMap(sharedDir, "Library/iTunes_Control", null, RecordType.Directory, 16832);

                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                foreach (BackupMessageInfo info in backupInfoList)
                {
                    string devicePath = info.DevicePath;
                    string localPath = info.LocalPath;
                    if (!string.IsNullOrEmpty(devicePath))
                    {
                        if (!string.IsNullOrEmpty(localPath))
                        {
                            string savePath = string.Empty;
                            // Removes as many leading characters as srcPath has, but at most the
                            // length minus one, so at least one character remains; spaces are then
                            // trimmed. Example: with a 30-character srcPath, a 40-character device
                            // path keeps its last 10 characters, while a 12-character one keeps
                            // only its last character.
                            string relativePath = StringUtil.TrimChar(devicePath.Remove(0, Math.Min(srcPath.Length, devicePath.Length - 1)), ' ');
                            // The order of these tests decides the domain. The narrower
                            // "Library/iTunes_Control/iTunes" test comes first, ahead of the
                            // broader "Library/iTunes_Control" branch below.
                            if (relativePath.StartsWith("Library/iTunes_Control/iTunes", StringComparison.OrdinalIgnoreCase))
                            {
                                savePath = targetDir;
                            }
                            else if (relativePath.StartsWith("Library/ConfigurationProfiles", StringComparison.OrdinalIgnoreCase))
                            {
                                savePath = targetDir;
                            }
                            else if (relativePath.StartsWith("Library/iTunes_Control", StringComparison.OrdinalIgnoreCase))
                            {
                                savePath = sharedDir;
                            }
                            else if (relativePath.StartsWith("shared-prefix", StringComparison.OrdinalIgnoreCase))
                            {
                                savePath = sharedDir;
                            }
                            // GetDirectoryName can return backslashes, which are turned back into
                            // forward slashes. A file at the top level gives an empty parent and
                            // no directory entries.
                            string parentRelativePath = System.IO.Path.GetDirectoryName(relativePath).Replace('\\', '/');
                            if (!string.IsNullOrEmpty(parentRelativePath))
                            {
                                // Parents are added only when a domain was chosen. A path matching
                                // none of the prefixes still gets a file entry, with an empty
                                // root.
                                if (!dictionary.ContainsKey(parentRelativePath) && !string.IsNullOrEmpty(savePath))
                                {
                                    AddToBackupMap(savePath, parentRelativePath, dictionary);
                                }
                            }
                            AddToBackupMap(savePath, relativePath, fsSource.LoadFSFileEntry(localPath), RecordType.File, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers every ancestor directory before the path itself, each ancestor only once per
        /// dictionary, with "/Documents/" in an ancestor swapped for "/Library/". Example:
        /// "Library/iTunes_Control/Music/F01" records "Library/iTunes_Control/Music", then
        /// "Library/iTunes_Control", then "Library", and stops at the empty parent. Directory
        /// entries are then added from "Library" down to "F01".
        /// </summary>
        private void AddToBackupMap(string savePath, string parentRelativePath, Dictionary<string, string> includeParents)
        {
            string tempParentPath = System.IO.Path.GetDirectoryName(parentRelativePath).Replace('\\', '/').Replace("/Documents/", "/Library/");
            if (!string.IsNullOrEmpty(tempParentPath))
            {
                if (!includeParents.ContainsKey(tempParentPath))
                {
                    includeParents.Add(tempParentPath, tempParentPath);
                    AddToBackupMap(savePath, tempParentPath, includeParents);
                }
            }
            AddToBackupMap(savePath, parentRelativePath, null, RecordType.Directory, 16832);
        }

        /// <summary>
        /// Copies only when the source exists. Any exception is logged and swallowed, and the
        /// destination entry is returned either way, so the caller relies on its Exists.
        /// </summary>
        private IFSEntry WriteFileEntry(string path, IFSEntry file)
        {
            IFSFileEntry fileEntry = LoadFSFileEntry(path);
            try
            {
                if (file.Exists)
                {
                    file.WriteContentsTo(fileEntry, true);
                }
            }
            catch (System.Exception ex)
            {
                LogManager.WriteError("AddToBackupMap", ex);
            }
            return fileEntry;
        }

        /// <summary>
        /// A new key is added only when its destination exists, and an existing key is updated if
        /// the destination exists. An existing key whose destination is missing is removed from the
        /// map.
        /// </summary>
        private void AddToBackupMap(string rootPath, string relativePath, IFSEntry file, RecordType type, bool isSystemFile)
        {
            string key = BackupPathUtil.GetKey(rootPath, relativePath);
            IFSEntry fileEntry = WriteFileEntry(key, file);
            SyncObjectInfo backupInfo;
            if (!syncObjectInfoMap.TryGetValue(key, out backupInfo))
            {
                if (fileEntry.Exists)
                {
                    backupInfo = SyncObjectInfo.Create(fileEntry, key, rootPath, relativePath, isSystemFile);
                    backupInfo.RecordType = type;
                    syncObjectInfoMap.Add(key, backupInfo);
                }
            }
            else if (fileEntry.Exists)
            {
                backupInfo.SetFileEntry(fileEntry, isSystemFile);
                backupInfo.RecordType = type;
            }
            else
            {
                syncObjectInfoMap.Remove(key);
            }
        }

        /// <summary>
        /// True for paths strictly below an excluded key; an exact match of that key alone is
        /// false. Examples: "Library/Caches/x" gives true and "Library/Caches" gives false, while
        /// "Library/ConfigurationProfiles/PublicInfo" gives true because it lies under
        /// "Library/ConfigurationProfiles". Since StartsWith is used, "Library/CachesOld" also
        /// gives true.
        /// </summary>
        protected bool IsMatchSystemLimit(SyncObjectInfo info)
        {
            if (!string.IsNullOrEmpty(info.RelativePath))
            {
                foreach (var sup in excludedPath)
                {
                    if (!string.Equals(info.RelativePath, sup.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        if (info.RelativePath.StartsWith(sup.Key, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    internal class LocalBackupFileSync : BackupFileSync
    {
        /// <summary>
        /// Uses the same local folder for both volumes, each wrapped in its own LocalVolume.
        /// </summary>
        public LocalBackupFileSync(AMDeviceInfo deviceInfo, string localPath, string devicePath, FileSyncFilter filter, SyncCompletedHandler handler, object userData)
            : this(deviceInfo, new LocalVolume(localPath), new LocalVolume(localPath), devicePath, filter, handler, userData)
        {
        }

        public LocalBackupFileSync(AMDeviceInfo deviceInfo, IFSVolume sourceVolume, IFSVolume destVolume, string devicePath, FileSyncFilter filter, SyncCompletedHandler handler, object userData)
            : base(deviceInfo, sourceVolume, destVolume, devicePath, filter, handler, userData)
        {
        }
    }
}

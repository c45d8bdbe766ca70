/*
 * Base task that builds backup manifest records from a local source folder and copies the matching
 * files into a storage folder. OnPreExecute loads the device's manifest record dictionary, so it
 * must run before any record helper. Subclasses override OnWork and call AddDirRecord or
 * AddFileRecord. Each record is keyed by BackupService.GetBackupFileId(domain, path), and its file
 * is copied into storage under that key, nested in a two-character folder for version 10 and
 * later. CreateMbdb then returns a rebuild task over all current records, targeting Manifest.db or
 * Manifest.mbdb depending on the device version.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS;
using ZALRELIN.Common;
using System.Security.Cryptography;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// BuildTask
    /// </summary>
    [Obsolete]
    internal class MbdbBuildTask : AsyncTask
    {
        /// <summary>
        /// 指定设备
        /// </summary>
        protected IOSDevice? device;
        /// <summary>
        /// 本地源
        /// </summary>
        protected IMutableDirectoryInfo? localsource;
        /// <summary>
        /// localtmpstorage
        /// </summary>
        protected IMutableDirectoryInfo? storage;

        /// <summary>
        /// isIOS10
        /// </summary>
        private bool isIOS10;

        /// <summary>
        /// 文件列表
        /// </summary>
        protected Dictionary<string, MBFileRecord> files;

        /// <summary>
        /// 文件个数
        /// </summary>
        private int filesCount;

        /// <summary>
        /// MbdbBuildTask
        /// </summary>
        /// <param name="device"></param>
        /// <param name="localsource"></param>
        /// <param name="storage"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        public MbdbBuildTask(IOSDevice? device, IMutableDirectoryInfo? localsource, IMutableDirectoryInfo? storage, SyncCompletedHandler? completed, object? userState) : base(completed, userState)
        {
            this.device = device;
            this.localsource = localsource;
            this.storage = storage;
            // The flag is computed once. It selects Manifest.db over Manifest.mbdb and the nested
            // storage layout. A null device throws here, despite the nullable parameter.
            this.isIOS10 = device.BaseDevice!.Info.ProductVersion.Major >= 10;
        }

        /// <summary>
        /// 文件个数
        /// </summary>
        public int FilesCount => filesCount;

        /// <summary>
        ///OnPreExecute
        /// </summary>
        protected override void OnPreExecute()
        {
            // Until this runs, files is null, and every Add* helper would throw. The helpers add
            // to and remove from this dictionary.
            files = device!.RestoreManager.ManifestFiles;
            base.OnPreExecute();
        }

        /// <summary>
        /// CreatePurplebuddy
        /// </summary>
        /// <param name="backupFolder"></param>
        protected bool CreatePurplebuddy(string backupFolder)
        {
            // The same backup folder serves as both local source and storage. The nested task has
            // no completion handler or user state.
            var task = new PurplebuddyMbdbBuildTask(this.device, new MutableDirectoryInfo(backupFolder), new MutableDirectoryInfo(backupFolder), null, null);
            return ExecuteTask(task, 0);
        }

        /// <summary>
        /// CreateMbdb
        /// </summary>
        /// <param name="bcreateNew"></param>
        /// <returns></returns>
        protected IAsyncTask CreateMbdb(bool bcreateNew = true)
        {
            var mbdbFile = this.localsource!.GetFile("Manifest.db");
            // Versions before 10 use the older Manifest.mbdb file name instead.
            if (!this.isIOS10)
            {
                mbdbFile = this.localsource!.GetFile("Manifest.mbdb");
            }
            // All records gathered so far are handed over, and bcreateNew is passed through
            // unchanged.
            return MbdbFileRebuildTask.GetRebuildTask(mbdbFile, files.Values, bcreateNew);
        }

        #region 公共函数 添加文件记录

        /// <summary>
        /// GetBackupFileInfo
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private IMutableFileInfo? GetBackupFileInfo(string key)
        {
            return storage!.GetFile(GetBackupFilePath(key));
        }
        
        /// <summary>
        /// GetBackupFilePath
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetBackupFilePath(string key)
        {
            //IOS10
            if (isIOS10 && !String.IsNullOrEmpty(key) && key.Length > 20)
            {
                // Example: a 40-character key starting "ab" becomes "ab/<key>" inside storage.
                // Keys of 20 characters or fewer, and every key before version 10, stay flat.
                return storage!.PathUtils.Combine(key.Substring(0, 2), key);
            }

            return key;
        }

        /// <summary>
        /// CopyLocalFileToBackup
        /// </summary>
        /// <param name="itemKey"></param>
        /// <param name="fileInfo"></param>
        protected IFileInfo? CopyLocalFileToBackup(string itemKey, IFileInfo? fileInfo)
        {
            // The destination is returned even when no copy happens, so callers must check its
            // Exists. A null fileInfo throws inside the try and is logged like a copy error.
            var storageFileInfo = GetBackupFileInfo(itemKey);
            try
            {
                if (fileInfo.Exists)
                {
                    // The copy overwrites any file already in storage under this key.
                    fileInfo.CopyTo(storageFileInfo, true);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Copy file to backup Error: ", ex);
            }
            return storageFileInfo;
        }

        /// <summary>
        /// 添加目录记录
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="remotePath"></param>
        protected void AddDir(string domain, string remotePath, Dictionary<string, string> domaindirs)
        {
            // The method walks up the parent chain before recording remotePath itself. For "a/b/c"
            // it records "a", then "a/b", then "a/b/c". Parents already present in domaindirs are
            // not walked again.
            var directoryName = System.IO.UnixPath.ReplaceDirectorySeparatorChars(System.IO.UnixPath.GetDirectoryName(remotePath));
            if (!string.IsNullOrEmpty(directoryName))
            {
                if (!domaindirs.ContainsKey(directoryName))
                {
                    domaindirs.Add(directoryName, directoryName);
                    AddDir(domain, directoryName, domaindirs);
                }
            }
            // Each path reaching this call, including the leaf, is recorded as a directory with
            // Complete protection and the default mode.
            AddDirRecord(domain, remotePath, null, MbdbProtectionClass.Complete);
        }

        /// <summary>
        /// AddFileRecord
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="remotePath"></param>
        /// <param name="fileInfo"></param>
        /// <param name="protection"></param>
        /// <param name="needHash"></param>
        /// <returns></returns>
        protected MBFileRecord? AddFileRecord(string domain, string remotePath, IFileInfo fileInfo, MbdbProtectionClass protection, bool needHash = true)
        {
            try
            {
                // Only the file-name part goes through ReplaceLatinEncodingName, and the directory
                // part is kept. The key below is computed from this rewritten path.
                remotePath = System.IO.UnixPath.Combine(System.IO.UnixPath.GetDirectoryName(remotePath), System.IO.UnixPath.ReplaceLatinEncodingName(System.IO.UnixPath.GetFileNameExceptVolumeSeparatorChar(remotePath)));
                var itemKey = BackupService.GetBackupFileId(domain, remotePath);
                // The file is copied before the lookup, so existing records also get a fresh copy.
                var storageFileInfo = CopyLocalFileToBackup(itemKey, fileInfo);
                // There are four outcomes. A new key with a file creates and counts a record. A
                // new key without a file logs a warning and returns null. An existing key with a
                // file updates its info and protection. An existing key without a file removes the
                // record, yet the removed object is still returned.
                if (!files.TryGetValue(itemKey, out var entry))
                {
                    if (storageFileInfo.Exists)
                    {
                        entry = MBFileRecord.CreateFile(storageFileInfo, itemKey, domain, remotePath, needHash);
                        entry.ProtectionClass = protection;
                        files.Add(itemKey, entry);
                        // Only newly created records are counted; updates leave the count
                        // unchanged.
                        filesCount += 1;
                    }
                    else
                    {
                        Loger.Warn($"'{remotePath}'-'{fileInfo.FullName}' not found, add manifest.db failure.");
                    }
                }
                else if (storageFileInfo.Exists)
                {
                    entry.UpdateFileInfo(storageFileInfo, needHash);
                    entry.ProtectionClass = protection;
                }
                else
                {
                    files.Remove(itemKey);
                }
                return entry;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("AddFileRecord3 failed: " + remotePath, ex);
                // Any exception, including one from hashing or key creation, yields null instead
                // of propagating.
                return null;
            }
        }

        /// <summary>
        /// AddFileRecord
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="remotePath"></param>
        /// <param name="fileInfo"></param>
        /// <param name="protection"></param>
        /// <param name="needHash"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        protected MBFileRecord? AddFileRecord(string domain, string remotePath, IFileInfo fileInfo, MbdbProtectionClass protection, bool needHash, int mode)
        {
            var fileRecord = AddFileRecord(domain, remotePath, fileInfo, protection, needHash);
            if (fileRecord != null)
            {
                // The int is cast to ushort, so in an unchecked context values above 65535 wrap.
                fileRecord.Mode = (ushort)mode;
            }

            return fileRecord;
        }

        /// <summary>
        /// AddDirRecord
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="remotePath"></param>
        /// <param name="dirInfo"></param>
        /// <param name="Protection"></param>
        /// <param name="Mode"></param>
        protected void AddDirRecord(string domain, string remotePath, IDirectoryInfo? dirInfo = null, MbdbProtectionClass Protection = MbdbProtectionClass.Unspecified, uint Mode = 16832)
        {
            var itemKey = BackupService.GetBackupFileId(domain, remotePath);
            // An existing record keeps its protection and mode. When no mode is given, 16832 is
            // used.
            if (!files.TryGetValue(itemKey, out var entry))
            {
                entry = MBFileRecord.CreateDir(dirInfo, itemKey, domain, remotePath);
                entry.ProtectionClass = Protection;
                entry.Mode = (ushort)Mode;
                files.Add(itemKey, entry);
            }
        }

        /// <summary>
        /// AddDirRecord
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="remotePath"></param>
        /// <param name="dirInfo"></param>
        /// <param name="protection"></param>
        /// <param name="mode"></param>
        protected void AddDirRecord(string domain, string remotePath, IDirectoryInfo? dirInfo, MbdbProtectionClass protection, ushort mode)
        {
            // An int literal that fits in a ushort binds to this overload rather than the uint
            // one, as with the 16841 calls in the subclasses. Its behaviour matches the other
            // overload.
            var itemKey = BackupService.GetBackupFileId(domain, remotePath);
            if (!files.TryGetValue(itemKey, out var entry))
            {
                entry = MBFileRecord.CreateDir(dirInfo, itemKey, domain, remotePath);
                entry.ProtectionClass = protection;
                entry.Mode = mode;
                files.Add(itemKey, entry);
            }
        }

        #endregion
    }
}

/*
 * Builds backup manifest records for one app's files before a restore. The constructor takes a
 * list of RestoreFiles, each pairing a local file with its device path. OnWork records the roots
 * of the app domain and its group domain, then turns every entry into a directory record, a
 * database record set or a plain file record. It always returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device.IOS.Protocols
{
    class WeChatMbdbBuildTask : MbdbBuildTask
    {
        private List<RestoreFiles> needRestoreFiles;
        public WeChatMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, List<RestoreFiles> allFiles,
                                   SyncCompletedHandler completed, object userState)
            : base(device, localsource, storage, completed, userState)
        {
            this.needRestoreFiles = allFiles;
        }

        protected override bool OnWork(object workUserState)
        {
            UpdateWeChatDbRecord();
            return true;
        }
        private void UpdateWeChatDbRecord()
        {
            var domain = "AppDomain-com.tencent.xin";
            AddDirRecord(domain, string.Empty, null, MbdbProtectionClass.Unspecified, 0x41ED);
            string group = "AppDomainGroup-group.com.tencent.xin";
            AddDirRecord(group, string.Empty, null, MbdbProtectionClass.Unspecified, 0x41ED);
            // needRestoreFiles must not be null, since a foreach over null throws.
            foreach (var item in needRestoreFiles)
            {
                UpdateMbdbRecord(item);
            }
        }

        private void UpdateMbdbRecord(RestoreFiles record)
        {
            var domain = "AppDomain-com.tencent.xin";
            // ToLower makes the test case-insensitive: a local path holding the group name in any
            // letter case is recorded under the group domain.
            if (record.localpath.ToLower().Contains("group.com.tencent.xin"))
                domain = "AppDomainGroup-group.com.tencent.xin";

            // Folders get only a directory record and never reach the database check.
            if (record.filetype == MbdbFileType.Folder)
            {
                AddDirRecord(domain, record.devpath, null, MbdbProtectionClass.Unspecified, 0x41ED);
                return;
            }
            bool IsEncypted = false;

            // Only the return value of IsEncryptedDB selects the database path; the out flag is
            // never read.
            if (ZALRELIN.Common.Data.SqliteHelper.IsEncryptedDB(record.localpath, out IsEncypted))
            {
                AddSqliteRecord(domain, record.devpath, record.localpath);
                return;
            }
            // Other files are added with false where database files pass true, and without a mode
            // value.
            AddFileRecord(domain, record.devpath, localsource.GetFile(record.localpath), MbdbProtectionClass.CompleteUntilFirstUserAuthentication, false);
        }

        /// <summary>
        /// 添加数据库相关文件记录
        /// </summary>
        private void AddSqliteRecord(string domain, string devpath, string localpath)
        {
            IMutableFileInfo file = this.localsource.GetFile(localpath);
            AddFileRecord(domain, devpath, file, MbdbProtectionClass.CompleteUntilFirstUserAuthentication, true, 0x81a4);
            // A companion missing on disk is created empty first, so the database and both
            // companions are always recorded together.
            file = this.localsource.GetFile(localpath + "-shm");
            if (!file.Exists)
            {
                using (Stream stream = IFileConsumerHelper.Create(file))
                {
                }
                file.Refresh();
            }
            AddFileRecord(domain, devpath + "-shm", file, MbdbProtectionClass.CompleteUntilFirstUserAuthentication, true, 0x81a4);
            file = this.localsource.GetFile(localpath + "-wal");
            if (!file.Exists)
            {
                using (Stream stream = IFileConsumerHelper.Create(file))
                {
                }
                file.Refresh();
            }
            AddFileRecord(domain, devpath + "-wal", file, MbdbProtectionClass.CompleteUntilFirstUserAuthentication, true, 0x81a4);
        }
    }


    class RestoreFiles
    {
        /// <summary>
        /// localpath is used both to read the file through localsource and for the group-domain
        /// test; devpath is the path recorded under the domain.
        /// </summary>
        public string localpath;
        public string devpath;
        public MbdbFileType filetype;
        public RestoreFiles() { }
    }
}

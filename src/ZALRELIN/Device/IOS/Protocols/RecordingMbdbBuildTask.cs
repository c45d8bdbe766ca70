/*
 * Records voice memos into a built backup under MediaDomain Library/Recordings: the
 * CloudRecordings database from a caller-given path with its -shm and -wal companions, then each
 * recording whose local file exists. OnWork fails early, with a log line, when the database file
 * is missing, and otherwise reports success even if some recordings are skipped. Recordings marked
 * deleted have their local file emptied before being recorded, with the old contents copied aside.
 */
using System;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device;
using System.IO;
using ZALRELIN.Common;
using System.Reflection;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS.Protocols
{
    internal class RecordingMbdbBuildTask : MbdbBuildTask
    {
        private List<RecordingBuildRecord> recordingsFiles;
        private string dbPath;
        public RecordingMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, List<RecordingBuildRecord> allRecordings, string dbPath,SyncCompletedHandler completed, object userState)
            :base(device, localsource, storage, completed, userState)
        {
            this.recordingsFiles = allRecordings;
            this.dbPath = dbPath;
        }

        protected override bool OnWork(object workUserState)
        {
            // Checked before any record is added, so a missing database leaves no directory or
            // file records from this run.
            if (!File.Exists(this.dbPath))
            {
                Loger.WriteLine("Recording db is not exist: " + this.dbPath, LogLevel.error);
                return false;
            }
            var mediaDomain = "MediaDomain";
            base.AddDirRecord(mediaDomain, string.Empty, Protection: MbdbProtectionClass.None, Mode: 0x41ED);
            base.AddDirRecord(mediaDomain, "Library", Protection: MbdbProtectionClass.None, Mode: 0x41ED);
            //Audio DIR
            base.AddDirRecord(mediaDomain, "Library/Recordings", Protection: MbdbProtectionClass.None, Mode: 0x41ED);

            //CloudRecordings.db
            AddRecordingSqlite();

            //Recordings .m4a
            if (recordingsFiles != null && recordingsFiles.Count > 0)
            {
                foreach (var item in recordingsFiles)
                {
                    // Recordings without a local file are skipped silently.
                    if (File.Exists(item.localPath))
                    {
                        // while the deleted file is exist, clear its contents 
                        if (item.isDeleted)
                        {
                            // The contents are copied to a "_tmp" sibling, then the file is
                            // deleted and recreated empty, so the record below describes an empty
                            // file. If the copy fails, for example because the "_tmp" file already
                            // exists, the exception is logged and the original stays as it was.
                            try
                            {
                                File.Copy(item.localPath, item.localPath + "_tmp");
                                File.Delete(item.localPath);
                                using (FileStream stream = new FileStream(item.localPath, FileMode.Create))
                                {
                                    stream.Close();
                                }
                            }
                            catch (Exception e)
                            {
                                Loger.WriteLine("RecordingMbdbBuildTask create deleted file failed", e);
                            }
                        }

                        // The device name comes from relativePath's file name; when that has no
                        // extension, the local file's name plus ".m4a" is used. Example:
                        // relativePath "Recordings/memo" with a local file named "abc" becomes
                        // "Library/Recordings/abc.m4a".
                        var outFileName = "Library/Recordings/" + UnixPath.GetFileName(item.relativePath);
                        // create Memo file record 
                        if (string.IsNullOrEmpty(UnixPath.GetExtensionWithoutDot(item.relativePath)))
                        {
                            outFileName = "Library/Recordings/" + UnixPath.GetFileName(item.localPath) + ".m4a";
                        }

                        AddFileRecord(mediaDomain, outFileName, localsource.GetFile(item.localPath), MbdbProtectionClass.Protected, item.needHash);
                    }
                }
            }

            return true;
        }

        #region ---AddRecordSqlite---
        private void AddRecordingSqlite()
        {
            var mediaDomain = "MediaDomain";

            var fInfo = localsource.GetFile(dbPath);
            // All three database records pass mode 0x81A4 and false as the fifth argument, and a
            // missing companion gets a helper consumer opened and disposed on it and is refreshed
            // before its record.
            AddFileRecord(mediaDomain, "Library/Recordings/CloudRecordings.db", fInfo, MbdbProtectionClass.BackupThisDeviceOnly,false,0x81A4);

            fInfo = localsource.GetFile(dbPath + "-shm");
            if (!fInfo.Exists)
            {
                using (IFileConsumerHelper.Create(fInfo)) ;
                fInfo.Refresh();
            }
            AddFileRecord(mediaDomain, "Library/Recordings/CloudRecordings.db-shm", fInfo, MbdbProtectionClass.BackupThisDeviceOnly, false, 0x81A4);

            fInfo = localsource.GetFile(dbPath + "-wal");
            if (!fInfo.Exists)
            {
                using (IFileConsumerHelper.Create(fInfo)) ;
                fInfo.Refresh();
            }
            AddFileRecord(mediaDomain, "Library/Recordings/CloudRecordings.db-wal", fInfo, MbdbProtectionClass.BackupThisDeviceOnly, false, 0x81A4);
        }

        #endregion
    }

    /// <summary>
    /// Describes one recording for the builder: its device-relative path, its local file, needHash,
    /// which is passed unchanged to AddFileRecord, and isDeleted, which defaults to false and
    /// triggers emptying of the local file.
    /// </summary>
    internal class RecordingBuildRecord
    {
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public string relativePath;
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public string localPath;
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public bool needHash;
        public bool isDeleted = false;
    }
}

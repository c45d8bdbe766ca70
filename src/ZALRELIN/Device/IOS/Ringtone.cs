/*
 * Models iOS ringtones and holds the tasks and backup handlers for ringtone preferences, SMS and
 * two social apps. Ringtone adds a ringtone type and a UID, stored in its media record, to the
 * playable media base. RingtonePrefsDBLoadTask keeps a fresh local copy of the ringtone
 * preferences database, and SaveRingtonePrefsTask commits edited prefs, builds plist records
 * through RingtonePrefsMbdbBuildTask and then runs a restore unless the device is in restore mode.
 * SMSBackupHandler reads the SMS database as soon as it is backed up, using SMSDB6ForBackup, to
 * learn which attachments must follow, and signals completion once the database files and those
 * attachments have arrived.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Configuration;
using System.IO;
using System.Data.SQLite;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 铃声
    /// </summary>
    class Ringtone : PlayableMedia, IRingtone
    {
        /// <summary>
        /// Creates a ringtone for a new file; all shared state is set up by the media base class.
        /// </summary>
        public Ringtone(RingtoneManager owner, string fileName, MediaCategoryType category)
            : base(owner, fileName, category)
        {
        }

        /// <summary>
        /// Wraps an existing media record, which also becomes the storage behind the UID property.
        /// </summary>
        public Ringtone(RingtoneManager owner, MediaRecord mediaInfo)
            : base(owner, mediaInfo)
        {

        }



        #region ICloneable 成员

        /// <summary>
        /// Copies base media state, then the type if the source is an IRingtone and the UID if it
        /// is an IStringUIDKeyDataItem; the two checks are independent, so a plain media source
        /// only passes on base state.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            IRingtone s = source as IRingtone;
            if (s != null)
            {
                this.toneType = s.Type;
            }

            IStringUIDKeyDataItem s2 = source as IStringUIDKeyDataItem;
            if (s2 != null)
            {
                // Written into Record rather than a field, so it lands where the UID property
                // reads it.
                this.Record.UID = s2.UID;
            }
        }

        #endregion


        /// <summary>
        /// Held only in this object; unlike UID it is not kept in the media record.
        /// </summary>
        RingtoneType toneType;

        public RingtoneType Type
        {
            get
            {
                return this.toneType;
            }
            set
            {
                this.toneType = value;
            }
        }
        /// <summary>
        /// Backed by Record.UID, so Assign and this property always see the same value.
        /// </summary>
        public string UID
        {
            get
            {
                return this.Record.UID;
            }
            set
            {
                this.Record.UID = value;
            }
        }
        /// <summary>
        /// Hides the base Owner with a cast; both constructors only accept a RingtoneManager, so
        /// the cast holds for objects built here.
        /// </summary>
        public new RingtoneManager Owner
        {
            get
            {
                return (RingtoneManager)base.Owner;
            }
        }


    }


    /// <summary>
    /// Makes sure the ringtone preferences database exists locally under this device's backup
    /// folder, and fetches it only when the local copy is missing, empty or stale.
    /// </summary>
    class RingtonePrefsDBLoadTask : AsyncTask
    {
        SoundSettingManager owner;
        SyncLoadKind loadKind;
        System.Version osVersion;
        public RingtonePrefsDBLoadTask(SoundSettingManager owner, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;
            this.osVersion = owner.Device.BaseDevice.Info.ProductVersion;
        }

        /// <summary>
        /// 进度工作回调，在里面执行耗时的操作。
        /// </summary>
        /// <param name="workUserState"></param>
        protected override bool OnWork(object workUserState)
        {
            // A missing or empty file stays marked expired, so the fetch runs.
            bool isDbExpired = true;
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(this.DBPath);
            if (fileInfo.Exists && fileInfo.Length > 0)
            {
                // Ten seconds of tolerance: if the parent task started at time T, a file written
                // at T minus 5 s is reused, while one written at T minus 11 s is fetched again.
                isDbExpired = fileInfo.LastWriteTime < base.ParentTaskStartTime - TimeSpan.FromSeconds(10);
            }


            bool res = !isDbExpired;
            if (isDbExpired)
            {
                AMDevice baseDevice = this.owner.Device.BaseDevice;
                string remoteRoot = System.IO.PathUtils.Combine(IOSConfig.LocalTempPath, baseDevice.UDID);
                // The fetch uses a root made of the local temp path and the device UDID.
                GetUserDatabasesTask getDbsTask = new GetUserDatabasesTask(this.owner.Device, AMDeviceResKey.RingtonePrefsDB, remoteRoot, null, null);
                // Runs the fetch as a child task with one step.
                res = base.ExecuteTask(getDbsTask, null, TaskStep.None, 1);
                // FileInfo caches Exists and Length from its first query; without Refresh the
                // check below would still see the pre-fetch state.
                fileInfo.Refresh();
            }
            // Success needs both a successful or skipped fetch and a non-empty file on disk, so a
            // fetch that reports success without writing the file still fails.
            return res && fileInfo.Exists && fileInfo.Length > 0;
        }


        public string DBPath
        {
            get
            {
                // Combines the default iOS backup folder, the device UDID and the relative path
                // the device returns for this fixed file ID.
                return System.IO.PathUtils.Combine(System.IO.PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, this.owner.Device.BaseDevice.UDID), this.owner.Device.BaseDevice.GetBackupFilePath("662bc19b13aecef58a7e855d0316e4cf61e2642b"));
            }
        }

    }

    /// <summary>
    /// Saves edited ringtone preferences to the device by committing them, writing backup records
    /// for the plist and restoring those records.
    /// </summary>
    class SaveRingtonePrefsTask : AsyncTask
    {
        SoundSettingManager owner;
        RingtonePrefs prefs;
        public SaveRingtonePrefsTask(SoundSettingManager owner, RingtonePrefs prefs, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.prefs = prefs;
        }


        private const string UploadMediaMobileRoot = "/../";
        private const string UploadRingtonePrefsPath = UploadMediaMobileRoot + "Library/Preferences/com.apple.springboard.plist";

     
        bool UpdateAndUpload(AMDevice baseDevice)
        {            
            return this.UpdateDB(baseDevice);
        }

        bool UpdateDB(AMDevice baseDevice)
        {
            bool bRet = true;
            // Commit comes first so the plist read by the record build already holds the new
            // values.
            this.prefs.Commit();

            if (bRet)
            {
                bRet = UploadFilesByBackup(baseDevice);
                // The step counter advances after the upload whether or not the upload succeeded.
                base.IncStep();
            }

            return bRet;
        }

        /// <summary>
        /// Uses the device's backup folder as the source and its restore folder as the target, and
        /// returns false if the record build fails.
        /// </summary>
        private bool UploadFilesByBackup(AMDevice baseDevice)
        {
            bool bRet = true;

            bRet = false;
            IOSDevice device = this.owner.Device;
            string srcDbFile = System.IO.PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, baseDevice.UDID);
            MutableDirectoryInfo restoreRoot = new MutableDirectoryInfo(System.IO.PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));
            MutableDirectoryInfo dbRoot = new MutableDirectoryInfo(srcDbFile);


            // The committed plist is taken from the backup folder and copied into the restore
            // folder with its record.
            RingtonePrefsMbdbBuildTask mbdbTask = new RingtonePrefsMbdbBuildTask(device, dbRoot, restoreRoot, null, null);

            if (base.ExecuteTask(mbdbTask))
            {
                // In restore mode, building the records counts as success and no restore task is
                // run here.
                if (device.IsRestoreMode)
                {
                    bRet = true;
                }
                else
                {
                    // Otherwise the restore manager's task is run with both folders, and its
                    // result becomes the result.
                    bRet = base.ExecuteTask(device.RestoreManager.GetRestoreTask(restoreRoot, dbRoot, null, null));
                }
            }

            return bRet;
        }



        /// <summary>
        /// 进度工作回调，在里面执行耗时的操作。
        /// </summary>
        /// <param name="workUserState"></param>
        protected override bool OnWork(object workUserState)
        {
            AMDevice baseDevice = this.owner.Device.BaseDevice;
            // Short-circuits: base.OnWork runs only if the commit and upload succeeded.
            return UpdateAndUpload(baseDevice) && base.OnWork(workUserState);
        }
    }

    /// <summary>
    /// Writes the backup records needed to restore the springboard plist in HomeDomain.
    /// </summary>
    class RingtonePrefsMbdbBuildTask : MbdbBuildTask
    {
        private const ushort DirectoryMode711 = 0x41C9;

        public RingtonePrefsMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, SyncCompletedHandler completed, object userState)
            : base(device, localsource, storage, completed, userState)
        {
            this.version = device.BaseDevice.Info.ProductVersion;
        }


        System.Version version;


        /// <summary>
        /// 进度工作回调，在里面执行耗时的操作。
        /// </summary>
        /// <param name="workUserState"></param>
        protected override bool OnWork(object workUserState)
        {
            // Returns true whether or not the plist was found.
            UpdateRingtoneDbRecord();
            return true;
        }
        void UpdateRingtoneDbRecord()
        {
            string domain = "HomeDomain";
            // Directory records are added from the domain root down: root, Library, then
            // Library/Preferences.
            base.AddDirRecord(domain, string.Empty, null, MbdbProtectionClass.None, DirectoryMode711);
            base.AddDirRecord(domain, "Library", null, MbdbProtectionClass.None, DirectoryMode711);
            // The Preferences directory uses a different protection class and mode from its
            // parents.
            base.AddDirRecord(domain, "Library/Preferences", null, MbdbProtectionClass.BackgroundOnly, (ushort)MbdbMode.Directory_700);

            // Finds the plist in the local source by the backup path the device gives for this
            // domain and relative path.
            IMutableFileInfo springboardPlist = localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/Preferences/com.apple.springboard.plist"));
            // If the plist is absent locally, only the directory records are written.
            if (springboardPlist.Exists)
            {
                AddFileRecord(domain, "Library/Preferences/com.apple.springboard.plist", springboardPlist, MbdbProtectionClass.BackgroundOnly, true, (ushort)MbdbMode.File_600);
            }


        }

    }

    /// <summary>
    /// Asks the backup engine for two fixed database files and uses NeedFiles completion.
    /// </summary>
    class RingtoneBackupHandler : BackupHandler
    {
        AMDevice device;
        static Dictionary<string, string> dbfiles = new Dictionary<string, string>
        {
            {"662bc19b13aecef58a7e855d0316e4cf61e2642b","662bc19b13aecef58a7e855d0316e4cf61e2642b"},
            {"22e3b6f23409a50b22b33df1881b50265ea10da3","22e3b6f23409a50b22b33df1881b50265ea10da3"}
        };
        public RingtoneBackupHandler(AMDevice device)
            : base(dbfiles, null, BackupHandler.CompleteWhith.NeedFiles)
        {
            this.device = device;
        }
    }

    /// <summary>
    /// Backs up the SMS databases and their attachments, tracks which attachments the database
    /// refers to so it can tell when all have arrived, and gives attachment outputs hashed names.
    /// </summary>
    class SMSBackupHandler : BackupHandler
    {
        private const string VarMobilePath = "/var/mobile/";
        private const string PrivateVarMobilePath = "/private/var/mobile/";
        AMDevice device;
        string attachmentsFolder;
        string partsFolder;
        string stickercacheFolder;
        string libraryRootPath;
        List<string> attachmentfiles;
        /// <summary>
        /// The same IDs serve as key and value; dbfiles.Count is also how many database files must
        /// be backed up before completion.
        /// </summary>
        static Dictionary<string, string> dbfiles = new Dictionary<string, string>
        {
            {"3d0d7e5fb2ce288813306e4d4636395e047a3d28","3d0d7e5fb2ce288813306e4d4636395e047a3d28"},
            {"bf01197b61bd101045f3421ec28b29e8cc0d3930","bf01197b61bd101045f3421ec28b29e8cc0d3930"}
        };
        /// <summary>
        /// Maps the device SMS folder to its relative output folder.
        /// </summary>
        static Dictionary<string, string> dbincludedirs = new Dictionary<string, string>
        {
            {"/var/mobile/Library/SMS/","SMS/"}
        };

        /// <summary>
        /// Attachment prefixes relative to the domain, matched against MBFileRecord paths in
        /// incremental checks; absAttachDomainPaths holds the same prefixes as absolute device
        /// paths for OnCheckBackupFile.
        /// </summary>
        static Dictionary<string, string> attachDomainPaths = new Dictionary<string, string>
        {
            {"Library/SMS/Attachments/","SMS/Attachments/"},
            {"Library/SMS/Parts/","SMS/Parts/"},
            {"Library/SMS/Drafts/","SMS/Drafts/"},
            {"Library/SMS/StickerCache/","SMS/StickerCache/"}
        };

        static Dictionary<string, string> absAttachDomainPaths = new Dictionary<string, string>
        {
            {"/var/mobile/Library/SMS/Attachments/","SMS/Attachments/"},
            {"/var/mobile/Library/SMS/Parts/","SMS/Parts/"},
            {"/var/mobile/Library/SMS/Drafts/","SMS/Drafts/"},
            {"/var/mobile/Library/SMS/StickerCache/","SMS/StickerCache/"}
        };
        /// <summary>
        /// IDs of files backed up before the attachment list is known; they are matched against
        /// that list once the SMS database is read.
        /// </summary>
        List<string> attachmentFileIds = new List<string>();
        /// <summary>
        /// Null until the SMS database is parsed, and stays null when the device's major version is
        /// below 6.
        /// </summary>
        Dictionary<string, string> needAttachmentFiles;
        int backupedAttachmentCount = 0;

        public SMSBackupHandler(AMDevice device)
            : base(dbfiles, dbincludedirs, BackupHandler.CompleteWhith.Custom)
        {
            this.device = device;
            // Major version 5 and later use /var/mobile; earlier ones use /private/var/mobile, so
            // version 4.3 gives /private/var/mobile/Library/.
            if (device.Info.ProductVersion.Major >= 5)
            {
                libraryRootPath = VarMobilePath + "Library/";
            }
            else
            {
                libraryRootPath = PrivateVarMobilePath + "Library/";
            }
            attachmentfiles = new List<string>();
            attachmentsFolder = System.IO.UnixPath.Combine(libraryRootPath, "SMS/Attachments");
            partsFolder = System.IO.UnixPath.Combine(libraryRootPath, "SMS/Parts");
            stickercacheFolder = System.IO.UnixPath.Combine(libraryRootPath, "SMS/StickerCache");
        }

        public override void OnAfterBackupFile(BackupFileEventArgs e)
        {
            base.OnAfterBackupFile(e);

            // Each file either counts toward the needed attachments or, while the list is unknown,
            // is recorded for later matching.
            if (this.needAttachmentFiles != null)
            {
                if (this.needAttachmentFiles.ContainsKey(e.FileID))
                {
                    this.backupedAttachmentCount++;
                }
            }
            else
            {
                this.attachmentFileIds.Add(e.FileID);
            }

            // When the SMS database itself arrives, its attachment list is loaded, which also
            // counts attachments that were already backed up.
            if (string.Equals(e.FileID, SMSFileID, StringComparison.OrdinalIgnoreCase))
            {
                LoadSmsAttachments(e.FileInfo);
            }

            // Completion needs the base count of database files to reach dbfiles.Count and every
            // needed attachment to be counted; with both files done and 3 attachments needed, the
            // third attachment's arrival fires OnNeedFilesFinished, and an empty list fires it at
            // once.
            if (this.backupeddbFilesCount >= dbfiles.Count)
            {
                if (this.needAttachmentFiles != null && this.backupedAttachmentCount >= this.needAttachmentFiles.Count)
                {
                    OnNeedFilesFinished(new BackupedFilesEventArgs(backupedfiles));
                }
            }
        }


        /// <summary>
        /// For files the base accepted, those under an absolute SMS attachment path are recorded
        /// and given a hashed output name.
        /// </summary>
        public override void OnCheckBackupFile(BackupFileEventArgs e)
        {
            base.OnCheckBackupFile(e);


            if (e.UseFile)
            {
                string fileName = e.FileName;
                foreach (var kv in absAttachDomainPaths)
                {
                    if (fileName.StartsWith(kv.Key))
                    {
                        this.attachmentfiles.Add(e.FileName);

                        var pathUtils = this.storage.PathUtils;


                        // Fallback folder when the base gave no output name or a long one;
                        // otherwise the directory of the base's output name is kept, without a
                        // leading separator.
                        string destdir = "SMS/Attachments";
                        //备份路径长度不超过183字节
                        if (!string.IsNullOrEmpty(e.OutFileName) && e.OutFileName.Length < 184)
                        {
                            destdir = pathUtils.GetDirectoryName(e.OutFileName).TrimStart(pathUtils.DirectorySeparatorChar);
                        }
                        // Invalid characters are replaced with '_' before the extension is taken,
                        // so the extension is usable in storage.
                        string extend = System.IO.UnixPath.GetExtension(pathUtils.ReplacePathInvalidChars(fileName, '_'));
                        // Hashing the full device path gives each attachment path a distinct,
                        // repeatable output name.
                        string encryName = ZALRELIN.Common.HashHelper.ComputeSHA1(fileName, Encoding.Unicode, true);
                        string outName;
                        if (!string.IsNullOrEmpty(extend))
                        {
                            outName = pathUtils.ChangeExtension(encryName, extend);
                        }
                        else
                        {
                            outName = encryName;
                        }

                        e.OutFileName = pathUtils.Combine(destdir, outName);
                        // Only the first matching prefix is applied.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// In incremental backups, an attachment the base rejected is still taken when its expected
        /// output file is missing from storage.
        /// </summary>
        public override bool OnCheckIncBackupFile(MBFileRecord fileRecord)
        {
            bool result = base.OnCheckIncBackupFile(fileRecord);
            if (!result)
            {
                string key = fileRecord.Key;
                string domain = fileRecord.Domain;
                string path = fileRecord.Path;

                try
                {
                    if (fileRecord.Type == FileSystemType.File)
                    {
                        if (!string.IsNullOrEmpty(path))
                        {
                            foreach (var kv in attachDomainPaths)
                            {
                                if (path.StartsWith(kv.Key))
                                {
                                    var pathUtils = this.storage.PathUtils;

                                    // Builds the output directory by swapping the domain prefix
                                    // for its output folder, e.g. Library/SMS/Parts/ab/1.jpg
                                    // becomes SMS/Parts/ab.
                                    string destdir = pathUtils.GetDirectoryName(pathUtils.ReplacePathInvalidChars(pathUtils.Combine(kv.Value, path.Substring(kv.Key.Length)), '_')).TrimStart(pathUtils.DirectorySeparatorChar);
                                    string extend = System.IO.UnixPath.GetExtension(pathUtils.ReplacePathInvalidChars(path, '_'));
                                    // The /var/mobile/ prefix makes the hash match the name
                                    // OnCheckBackupFile gives the same file under that absolute
                                    // path.
                                    string encryName = ZALRELIN.Common.HashHelper.ComputeSHA1(VarMobilePath + path, Encoding.Unicode, true);
                                    string outName;
                                    if (!string.IsNullOrEmpty(extend))
                                    {
                                        outName = pathUtils.ChangeExtension(encryName, extend);
                                    }
                                    else
                                    {
                                        outName = encryName;
                                    }

                                    var destFilePath = pathUtils.Combine(destdir, outName);

                                    // The file is backed up only if that output file does not
                                    // exist yet.
                                    result = !this.storage.FileExists(destFilePath);
                                    break;

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.Write(ex);
                    // Any failure while working out the name rejects the file.
                    result = false;
                }
            }


            return result;
        }


        /// <summary>
        /// Only runs for major version 6 and later; errors are logged and leave the counts as they
        /// were.
        /// </summary>
        void LoadSmsAttachments(IFileInfo fileInfo)
        {
            try
            {
                if (this.device.Info.ProductVersion.Major >= 6)
                {
                    // Disposing the reader closes its connection and deletes its temporary copy.
                    using (SMSDB6ForBackup db = new SMSDB6ForBackup(this.device.Info.ProductVersion, fileInfo))
                    {
                        var files = db.GetAllAttachmentFileFullNameList();
                        needAttachmentFiles = new Dictionary<string, string>();
                        foreach (var i in files)
                        {
                            // Keeps only "~/Library" entries, and Substring(2) strips "~/":
                            // "~/Library/SMS/Attachments/a.jpg" becomes
                            // "Library/SMS/Attachments/a.jpg".
                            if (!string.IsNullOrEmpty(i) && i.StartsWith("~/Library", StringComparison.OrdinalIgnoreCase))
                            {
                                var relativePath = i.Substring(2);
                                string domain = relativePath;
                                var fileFullName = SMSBackupHandler.VarMobilePath + relativePath;

                                // The ID is derived from MediaDomain and the relative path, so it
                                // can be compared with the FileID of backed-up files.
                                var fileId = BackupService.GetBackupFileId("MediaDomain", domain);
                                // Indexer assignment makes duplicate names collapse into one
                                // entry.
                                needAttachmentFiles[fileId] = fileFullName;                                
                            }
                        }

                        // Counts attachments that were backed up before the list existed.
                        if (needAttachmentFiles.Count > 0)
                        {
                            foreach (var i in attachmentFileIds)
                            {
                                if (needAttachmentFiles.ContainsKey(i))
                                {
                                    this.backupedAttachmentCount++;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
        }
        public IList<string> AttachmentFiles
        {
            get
            {
                return this.attachmentfiles;
            }
        }
        private const string SMSFileID = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
    }

    /// <summary>
    /// Reads attachment file names from a temporary copy of an SMS database.
    /// </summary>
    class SMSDB6ForBackup : DisposableObject
    {
        System.Version dbVersion;
        SqliteHelper connection;
        string dbPath;
        bool isTempDB;


        public SMSDB6ForBackup(System.Version dbVersion, IFileInfo fileInfo)
        {
            this.dbVersion = dbVersion;


            //for fix the database is locked problem
            this.isTempDB = true;
            this.dbPath = System.IO.Path.GetTempFileName();
            // Overwrites the new temp file with the database copy; Dispose deletes it again.
            fileInfo.CopyTo(new MutableFileInfo(dbPath), true);

            
            this.connection = new SqliteHelper(this.dbPath);
        }
        /// <summary>
        /// The connection is closed before the temporary file is deleted.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.connection.Close();
                if (this.isTempDB)
                {
                    FileUtils.SafeDeleteFile(this.dbPath);
                }
            }
        }

        public bool Exists
        {
            get
            {
                return File.Exists(this.dbPath);
            }
        }

        /// <summary>
        /// Returns the non-empty names; on error it logs and returns what was read up to that
        /// point.
        /// </summary>
        public IList<string> GetAllAttachmentFileFullNameList()
        {
            List<string> res = new List<string>();

            try
            {
                string sql = "select filename from attachment where filename is not null";

                using (var dr = this.connection.ExecuteReader(sql))
                {
                    while (dr.Read())
                    {
                        var i = dr.GetString(0);
                        if (!string.IsNullOrEmpty(i))
                        {
                            res.Add(i);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }

            return res;
        }

    }

    /// <summary>
    /// Passes the app identifier and group container to the shared social backup base.
    /// </summary>
    class LineBackupHandler : BaseSocialBackupHandler
    {
        public LineBackupHandler(AMDevice device)
            : base(device, "jp.naver.line", "group.com.linecorp.line")
        {
        }
    }

    class ViberBackupHandler : BaseSocialBackupHandler
    {
        public ViberBackupHandler(AMDevice device)
            : base(device, "com.viber", "group.viber.share.container")
        {
            // Adds one more file ID with its relative path to the files the base requests.
            this.NeedFiles["12b144c0bd44f2b3dffd9186d3f9c05b917cee25"] = "Photo/Photos.sqlite";
        }
    }
}

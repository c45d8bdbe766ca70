/*
 * Copies the voice-memo database from the device into a local temp folder so RecordingDB can read
 * it, and writes a replacement database back when clearing. RecordingDBLoadTask fixes the device
 * and local file names at construction, picking the cloud database names from major version 12.
 * Its OnWork downloads the database with its WAL and SHM journals and the iTunesCDB over AFC. From
 * major version 15, when the device has no database file, it relies on a user-database backup
 * instead. ClearRecordingDBTask takes a load task, clears through its RecordingDB, can upload the
 * local database files into a rebuilt Recordings folder, and can then run a media sync.
 */
using System;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Medias
{
    /// <summary>
    /// Load Recording.db specified to target location
    /// </summary>
    internal class RecordingDBLoadTask : AsyncTask
    {
        public const string DB_DIR = "Recordings/";
        public const string DB_FILENAME = "Recordings.db";
        /// <summary>
        /// Journal names follow the SQLite convention of the database name plus -wal and -shm.
        /// </summary>
        const string WAL_FILENAME = DB_FILENAME + "-wal";
        const string SHM_FILENAME = DB_FILENAME + "-shm";
        public const string CLOUDDB_FILENAME = "CloudRecordings.db";
        public const string CLOUDDBWAL_FILENAME = CLOUDDB_FILENAME + "-wal";
        public const string CLOUDDBSHM_FILENAME = CLOUDDB_FILENAME + "-shm";
        const string ITUNESCDB_PATH = "iTunes_Control/iTunes/iTunesCDB";
        const string ITUNESCDB_NAME = "iTunesCDB";
        /// <summary>
        /// Device-relative path of the database; the journal paths below sit beside it.
        /// </summary>
        public string dbPath;
        string dbWalPath;
        string dbShmPath;
        MediaManageBase owner;
        string tempDir;
        /// <summary>
        /// Local copy read by RecordingDB and uploaded by ClearRecordingDBTask.
        /// </summary>
        string localDBPath;
        string localCDBPath;
        int major;

        public RecordingDBLoadTask(MediaManageBase owner, bool forceLoad)
            : this(owner, forceLoad, null, null)
        {
        }

        public RecordingDBLoadTask(MediaManageBase owner, bool forceLoad, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            AMDevice device = owner.Device.BaseDevice;
            this.major = device.Info.ProductVersion.Major;
            this.tempDir = System.IO.Path.Combine(IOSConfig.LocalTempPath, System.IO.Path.Combine(device.UDID, "Media"));
            this.localDBPath = System.IO.Path.Combine(tempDir, DB_FILENAME);
            this.dbPath = DB_DIR + DB_FILENAME;
            this.dbWalPath = DB_DIR + WAL_FILENAME;
            this.dbShmPath = DB_DIR + SHM_FILENAME;
            // From major version 12 both the device and local names switch to the cloud database;
            // the iTunesCDB copy keeps the same local name.
            if (this.major >= 12)
            {
                this.localDBPath = System.IO.Path.Combine(tempDir, CLOUDDB_FILENAME);
                this.dbPath = DB_DIR + CLOUDDB_FILENAME;
                this.dbWalPath = DB_DIR + CLOUDDBWAL_FILENAME;
                this.dbShmPath = DB_DIR + CLOUDDBSHM_FILENAME;
            }
            this.localCDBPath = System.IO.Path.Combine(this.tempDir, ITUNESCDB_NAME);
        }

        protected override bool OnWork(object workUserState)
        {
            // From major version 15 a device with no database file over AFC is served by a backup;
            // otherwise the files are downloaded directly.
            if(owner.Device.BaseDevice.Info.ProductVersion.Major >= 15 && !owner.Device.FileManager.FileService.FileExists(dbPath))
            {
                return LoadByBackup();
            }
            else
            {
                return LoadByAfc();
            }
        }

        /// <summary>
        /// LoadByAfc
        /// </summary>
        /// <returns></returns>
        private bool LoadByAfc()
        {     
            AMDevice device = owner.Device.BaseDevice;
            try
            {
                // Takes the owner read section and the Watch resource lock; the finally block
                // releases them in reverse order on every exit.
                owner.BeginRead();
                device.BeginLockRes(AMDeviceResKey.Watch);
                AFCFileService iface = device.FileService;
                Loger.WriteLine("Begin Download Recording.db", LogLevel.Debug);
                this.StepCount = 4;
                // Local journal names track the database name chosen for the version, as the
                // device-side paths do.
                string localWalPath = System.IO.Path.Combine(this.tempDir, WAL_FILENAME);
                string localShmPath = System.IO.Path.Combine(this.tempDir, SHM_FILENAME);
                if (this.major >= 12)
                {
                    localWalPath = System.IO.Path.Combine(this.tempDir, CLOUDDBWAL_FILENAME);
                    localShmPath = System.IO.Path.Combine(this.tempDir, CLOUDDBSHM_FILENAME);
                }
                // The iTunesCDB download runs first and its result has no effect on the return
                // value.
                ExecuteTask(iface.GetFileTask(ITUNESCDB_PATH, this.localCDBPath, null, null));
                if (IsCancelled == false &&
                    ExecuteTask(iface.GetFileTask(dbPath, this.localDBPath, null, null)))
                {
                    IncStep();
                    // Old local journals are removed before the new ones arrive, so SQLite does
                    // not combine a journal from an earlier download with the freshly downloaded
                    // database.
                    if (File.Exists(localWalPath)) File.Delete(localWalPath);
                    if (File.Exists(localShmPath)) File.Delete(localShmPath);
                    // A journal missing on the device counts as success; only a failed download of
                    // an existing journal stops the chain.
                    if (IsCancelled == false &&
                        (iface.FileExists(dbWalPath) == false ||
                        ExecuteTask(iface.GetFileTask(dbWalPath, localWalPath, null, null))))
                    {
                        IncStep();
                        if (IsCancelled == false &&
                            (iface.FileExists(dbShmPath) == false ||
                            ExecuteTask(iface.GetFileTask(dbShmPath, localShmPath, null, null))))
                        {
                            IncStep();
                            Loger.WriteLine("End Download " + dbShmPath, LogLevel.Debug);
                            return true;
                        }
                    }
                }

                // Reached when any download failed or the task was cancelled.
                if (IsCancelled == false)
                {
                    // An error is reported only while the file service is running; the temp folder
                    // is still created so later writes into it do not fail.
                    if (iface.Started)
                    {
                        if (!System.IO.Directory.Exists(this.tempDir))
                        {
                            System.IO.Directory.CreateDirectory(this.tempDir);
                        }
                        this.ErrorText = "Recording.db do not Exists";
                        return false;
                    }
                }
            }
            finally
            {
                device.EndLockRes(AMDeviceResKey.Watch);
                owner.EndRead();
                Loger.WriteLine("End Download Recording.db", LogLevel.Debug);
            }

            // On cancellation or a stopped service the result is whether a local database file
            // exists, which may be left from an earlier load.
            return System.IO.File.Exists(this.localDBPath);
        }

        /// <summary>
        /// Reuses the local database when fresh, otherwise runs a user-database backup for voice
        /// memos; below major version 15 it returns true without checking anything.
        /// </summary>
        bool LoadByBackup()
        {
            AMDevice device = owner.Device.BaseDevice;
            if (device.Info.ProductVersion.Major >= 15)
            {
                bool needBackup;
                FileInfo fileInfo = new FileInfo(localDBPath);
                if (fileInfo.Exists && fileInfo.Length > 0)
                {
                    // Fresh means written no earlier than 10 seconds before the parent task
                    // started: with start time T, a file written at T minus 5 s is kept and one at
                    // T minus 11 s triggers a backup.
                    needBackup = fileInfo.LastWriteTime < (ParentTaskStartTime - TimeSpan.FromSeconds(10));
                }
                else
                {
                    needBackup = true;
                }
                bool backupSucceed = !needBackup;
                if (needBackup)
                {
                    string tempDir = PathUtils.Combine(IOSConfig.LocalTempPath, device.UDID);
                    GetUserDatabasesTask backupTask = new GetUserDatabasesTask(owner.Device, AMDeviceResKey.MediaVoiceMemos, tempDir, null, null);
                    // The backup writes into the UDID temp folder; Refresh re-reads the local file
                    // state after it finishes.
                    backupSucceed = ExecuteTask(backupTask, null, default(TaskStep), 1);
                    fileInfo.Refresh();
                }
                // Success needs both a successful or skipped backup and a non-empty local database
                // file.
                return backupSucceed && fileInfo.Exists && fileInfo.Length > 0;
            }
            return true;
        }
        public string DBPath => this.localDBPath;
        public MediaManageBase Owner => this.owner;

        /// <summary>
        /// Builds a new RecordingDB on each read, which the caller must dispose; versions below 5
        /// throw NotSupportedException.
        /// </summary>
        public RecordingDB RecordingDB
        {
            get
            {
                var device = this.owner.Device.BaseDevice;
                int majorVer = device.Info.ProductVersion.Major;
                if (majorVer >= 5)
                {
                    return new RecordingDB(device, this.localDBPath);
                }
                else
                {
                    throw new NotSupportedException($"Not support Load IOS{majorVer} Recording");
                }
            }
        }
    }

    internal class ClearRecordingDBTask : AsyncTask
    {
        private AMDevice device;
        private RecordingDBLoadTask loadTask;
        /// <summary>
        /// When true, ImportClearDB rebuilds the device Recordings folder from the local files;
        /// when false it does nothing and reports success.
        /// </summary>
        private bool bImoprt;
        public ClearRecordingDBTask(AMDevice device, RecordingDBLoadTask loadTask, SyncCompletedHandler completed, object userstate, bool bImoprt = false)
            : base(completed, userstate)
        {
            this.device = device;
            this.loadTask = loadTask;
            this.bImoprt = bImoprt;
        }

        /// <summary>
        /// The result is ImportClearDB's, since ClearAll's result is not kept.
        /// </summary>
        protected override bool OnWork(object userstate)
        {
            bool bClear;
            using (RecordingDB recordingDB = this.loadTask.RecordingDB)
            {
                recordingDB.ClearAll();
            }
            bClear = ImportClearDB();
            try
            {
                // A media sync runs only after a successful clear on major version 13 or later,
                // and any exception from it is swallowed so it cannot change the result.
                if (bClear && device.Info.ProductVersion.Major >= 13)
                {
                    MediaSyncTask task = new MediaSyncTask(this.device, null, this.loadTask.Owner, null, null, true);
                    ExecuteTask(task);
                }
            }
            catch { }
            return bClear;
        }


        /// <summary>
        /// ImportClearDB
        /// </summary>
        private bool ImportClearDB()
        {
            bool result = true;
            if (this.bImoprt)
            {
                // The folder is recreated only if deleting it succeeded.
                if (device.FileService.DeleteDirectory("/Recordings"))
                {
                    device.FileService.CreateDirectory("/Recordings");
                }
                // An empty AssetManifest.plist is written before the database files are uploaded.
                CreateAssetManifestPlist();
                string filePath = "Recordings/";
                // Without a local database nothing is uploaded and the import fails.
                if (System.IO.File.Exists(this.loadTask.DBPath))
                {
                    // The local database stays open in WAL journal mode for the whole upload.
                    using (new SqliteHelper(this.loadTask.DBPath, SQLiteJournalModeEnum.Wal))
                    {
                        // Uploads run in the order database, shm, wal, each only after the
                        // previous one succeeded; the files always use the cloud database names
                        // whatever the version.
                        if (ExecuteTask(device.FileService.PutFile(filePath + RecordingDBLoadTask.CLOUDDB_FILENAME, this.loadTask.DBPath, null, null)))//db
                        {
                            string shmFile = this.loadTask.DBPath + "-shm";
                            string walFile = this.loadTask.DBPath + "-wal";
                            // A missing local journal is created empty so the device always
                            // receives all three files.
                            if (System.IO.File.Exists(shmFile) == false)
                            {
                                using (System.IO.File.Create(shmFile)) { }
                            }
                            if (ExecuteTask(device.FileService.PutFile(filePath + RecordingDBLoadTask.CLOUDDBSHM_FILENAME, shmFile, null, null)))//shm
                            {
                                if (System.IO.File.Exists(walFile) == false)
                                {
                                    using (System.IO.File.Create(walFile)) { }
                                }
                                result = ExecuteTask(device.FileService.PutFile(filePath + RecordingDBLoadTask.CLOUDDBWAL_FILENAME, walFile, null, null));//wal
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces /Recordings/AssetManifest.plist with an empty dictionary saved as an XML
        /// property list.
        /// </summary>
        private void CreateAssetManifestPlist()
        {
            string filePath = "/Recordings/AssetManifest.plist";
            if (this.device.FileService.FileExists(filePath))
            {
                this.device.FileService.DeleteFile(filePath);
            }
            using (IOSFileStream stream = new IOSFileStream(this.device.FileService, filePath, AFCFileMode.FopenWR))
            {
                NSDictionary dict = new NSDictionary();
                dict.Save(stream, NSPropertyListFormat.Xml);
            }
        }
    }
}

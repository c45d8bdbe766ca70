/*
 * Brings a local copy of the device's photo library SQLite database, with its WAL and
 * shared-memory files, into a per-device temp folder and exposes it as an IPhotoDB. An existing
 * copy is reused when it is non-empty and was written after the parent task started. Otherwise the
 * database is fetched through the user-database backup task when the load way includes Backup, and
 * over AFC when that route is not used or fails. OnWork must run before DBPath or PhotoDB is read,
 * because it sets the local path.
 */
using System;
using System.Data.SQLite;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Conversion;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Photos;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Photos
{
    /// <summary>
    /// 加载PhotoDB
    /// </summary>
    class PhotoDBLoadTask : AsyncTask
    {
        private const string DB_DIR = "PhotoData/";
        private const string DB_FILENAME = "Photos.sqlite";
        private const string WAL_FILENAME = "Photos.sqlite-wal";
        private const string SHM_FILENAME = "Photos.sqlite-shm";

        /// <summary>
        /// These are device-side paths, relative to the root that the AFC file service exposes.
        /// </summary>
        private const string deviceDBPath = DB_DIR + DB_FILENAME;
        private const string deviceWalPath = DB_DIR + WAL_FILENAME;
        private const string deviceShmPath = DB_DIR + SHM_FILENAME;

        private PhotoManager manager;
        private string localDBPath;
        private string walPath;
        private string shmPath;
        private SyncLoadKind loadKind;
        private MobileResLoadWay loadWay;
        /// <summary>
        /// A local copy last written before this time counts as stale and is downloaded again.
        /// </summary>
        private DateTime parentTaskStartTime;
        public PhotoDBLoadTask(PhotoManager manager, SyncLoadKind loadKind, MobileResLoadWay loadWay, DateTime parentTaskStartTime, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.manager = manager;
            this.loadKind = loadKind;
            this.loadWay = loadWay;
            this.parentTaskStartTime = parentTaskStartTime;
        }

        protected override bool OnWork(object workUserState)
        {

            AMDevice device = manager.Device.BaseDevice;
            string tmpPath = System.IO.PathUtils.Combine(IOSConfig.LocalTempPath, device.UDID, "Photo");

            localDBPath = System.IO.PathUtils.Combine(tmpPath, DB_FILENAME);
            walPath = System.IO.Path.Combine(tmpPath, WAL_FILENAME);
            shmPath = System.IO.Path.Combine(tmpPath, SHM_FILENAME);

            FileInfo fi = new FileInfo(localDBPath);
            // For example, a copy written at 10:00 with a parent start of 10:05 is stale and
            // reloaded, while one written at 10:06 is reused and the result starts as true.
            bool needLoad = !fi.Exists || fi.Length <= 0 || fi.LastWriteTime < parentTaskStartTime;
            bool result = !needLoad;

            if (needLoad)
            {
                if ((loadWay & MobileResLoadWay.Backup) == MobileResLoadWay.Backup)
                {
                    //Load by wait
                    string userDBPath = PathUtils.Combine(IOSConfig.LocalTempPath, device.UDID);
                    GetUserDatabasesTask ins = new GetUserDatabasesTask(manager.Device, AMDeviceResKey.MobileOperate, userDBPath, null, null);
                    // Whichever route runs, the final check below still requires the local
                    // database file to exist and be large enough.
                    result = ExecuteTask(ins, 1);
                }
                if (!result)
                {
                    //Load by afc
                    result = LoadByAFC(device);
                }
                // The refresh is needed because FileInfo keeps the state it read before the
                // download.
                fi.Refresh();
            }

            // A local file under 1024 bytes counts as a failed load, even when a route reported
            // success.
            return result && fi.Exists && fi.Length >= 1024;
        }

        private bool LoadByAFC(AMDevice device)
        {
            bool done = false;
            // Serialised with any other code that locks the same SyncRoot, so such code does not
            // touch these local files at the same time.
            lock (manager.SyncRoot)
            {
                Loger.WriteLine("Begin Download PhotoDB", LogLevel.Info);
                base.StepCount = 3;//db,wal,shm
                AFCFileService fs = device.FileService;
                if (fs != null)
                {
                    // The photo resource lock is held across all three downloads and released in
                    // finally.
                    device.BeginLockRes(AMDeviceResKey.Photo);
                    try
                    {
                        if (ExecuteTask(fs.GetFileTask(deviceDBPath, localDBPath, null, null)))
                        {
                            base.IncStep();
                            // Old WAL and SHM files from an earlier copy are removed once the new
                            // database arrives, because SQLite would otherwise pair the fresh
                            // database with a stale journal.
                            if (File.Exists(walPath)) File.Delete(walPath);
                            if (File.Exists(shmPath)) File.Delete(shmPath);
                            if (!IsCancelled)
                            {
                                // A WAL file that is absent on the device counts as success and
                                // advances the step; only a failed download of an existing one
                                // stops the sequence. The SHM file below follows the same rule.
                                if (fs.FileExists(deviceWalPath)
                                    && !ExecuteTask(fs.GetFileTask(deviceWalPath, walPath, null, null)))
                                {
                                }
                                else
                                {
                                    base.IncStep();
                                    if (!IsCancelled)
                                    {
                                        if (fs.FileExists(deviceShmPath)
                                            && !ExecuteTask(fs.GetFileTask(deviceShmPath, shmPath, null, null)))
                                        {
                                        }
                                        else
                                        {
                                            base.IncStep();
                                            Loger.WriteLine("End Download PhotoDB", LogLevel.Info);
                                        }
                                    }
                                }
                            }
                        }
                        // Success depends only on the main database file existing locally. A
                        // failed WAL or SHM download does not change it.
                        done = File.Exists(localDBPath);
                        if (!done && !IsCancelled && fs.Started)
                        {
                            this.ErrorText = "PhotoDB do not Exists";
                            const int errorCode = 0x1001;
                            // The code is ORed in so earlier error bits are kept. It is set only
                            // when the file is missing, the task was not cancelled and the file
                            // service had started.
                            base.ErrorCode |= errorCode;
                        }
                    }
                    finally
                    {
                        device.EndLockRes(AMDeviceResKey.Photo);
                    }
                }
            }

            return done;
        }

        public string DBPath
        {
            get
            {
                return localDBPath;
            }
        }

        /// <summary>
        /// Builds a new reader on every access. iOS 5 and later get PhotoDB5 with the device
        /// version, and older versions throw NotSupportedException.
        /// </summary>
        public IPhotoDB PhotoDB
        {
            get
            {
                AMDevice device = manager.Device.BaseDevice;
                int majorVer = device.Info.ProductVersion.Major;
                if (majorVer >= 5)
                {
                    return new PhotoDB5(localDBPath, device.Info.ProductVersion);
                }
                else
                {
                    throw new NotSupportedException(string.Format("Not support Load IOS{0} Photo", majorVer));
                }
            }
        }
    }
}

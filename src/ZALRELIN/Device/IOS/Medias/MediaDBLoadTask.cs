/*
 * Copies the device's media library SQLite database from the device into a per-device local temp
 * folder, and exposes the local path and a reader over that copy. It also fetches the database's
 * -wal and -shm companion files when the device has them. The constructor fixes the local folder
 * from the device UDID. OnWork downloads the three files in order, and each step runs only if the
 * task is not cancelled and the step before it succeeded. If a download fails while the file
 * service is started, it falls back to unzipping database files through a repair helper. MediaDB
 * opens whatever sits at the local path, so it belongs after the work has finished.
 */
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Medias
{
    class MediaDBLoadTask : AsyncTask
    {
        public static readonly string artworkPath = "/iTunes_Control/iTunes/MediaLibrary-artwork.data";
        public const string DB_DIR = "/iTunes_Control/iTunes/";        
        public const string DB_FILENAME = "MediaLibrary.sqlitedb";
        const string WAL_FILENAME = DB_FILENAME + "-wal";
        const string SHM_FILENAME = DB_FILENAME + "-shm";

        const string ARTWORK6_DIR = "/iTunes_Control/iTunes/Artwork";
        const string ARTWORK_DATA = "MediaLibrary-artwork.data";

        const string ITUNESCDB_PATH = "/iTunes_Control/iTunes/iTunesCDB";
        const string ITUNESCDB_NAME = "iTunesCDB";

        public const string dbPath = DB_DIR + DB_FILENAME;
        const string dbWalPath = DB_DIR + WAL_FILENAME;
        const string dbShmPath = DB_DIR + SHM_FILENAME;

        MediaManageBase owner;
        string tempDir;
        string localDBPath;

        public MediaDBLoadTask(MediaManageBase owner, SyncCompletedHandler completed, object userState) : base(completed, userState)
        {
            this.owner = owner;
            AMDevice dev = owner.Device.BaseDevice;
            // The local folder is LocalTempPath/<UDID>/Media, so each device gets its own copy and
            // two devices never overwrite each other's database.
            tempDir = Path.Combine(IOSConfig.LocalTempPath, Path.Combine(dev.UDID, "Media"));
            localDBPath = Path.Combine(tempDir, DB_FILENAME);
        }

        protected override bool OnWork(object workUserState)
        {
            AMDevice dev = owner.Device.BaseDevice;
            try
            {
                // Both the owner's read section and the Media resource lock are released in the
                // finally block on every exit, including the early return when the device has no
                // file service.
                owner.BeginRead();
                dev.BeginLockRes(AMDeviceResKey.Media);
                AFCFileService asc = dev.FileService;
                if (asc == null) return false;

                Loger.WriteLine("Begin Download MediaDB", LogLevel.Verbose);
                StepCount = 4;
                string localDBWalPath = Path.Combine(tempDir, WAL_FILENAME);
                string localDBShmPath = Path.Combine(tempDir, SHM_FILENAME);
                if (!IsCancelled && ExecuteTask(asc.GetFileTask(dbPath, localDBPath, null, null)))
                {
                    IncStep();
                    // Journal files left over from an earlier run are deleted before the fresh
                    // download, so a new main database is never paired with an old SQLite journal
                    // that does not belong to it.
                    if (File.Exists(localDBWalPath)) File.Delete(localDBWalPath);
                    if (File.Exists(localDBShmPath)) File.Delete(localDBShmPath);
                    // The wal file is optional: if the device has none, this step passes without a
                    // download, but if one exists its download must succeed.
                    if (!IsCancelled && (!asc.FileExists(dbWalPath) || ExecuteTask(asc.GetFileTask(dbWalPath, localDBWalPath, null, null))))
                    {
                        IncStep();
                        if (!IsCancelled && (!asc.FileExists(dbShmPath) || ExecuteTask(asc
                            .GetFileTask(dbShmPath, localDBShmPath, null, null))))
                        {
                            IncStep();
                            Loger.WriteLine("End Download MediaDB", LogLevel.Verbose);

                            //download recordings
                            if (dev.Info.ProductVersion.Major < 15)
                            {
                                RecordingDBLoadTask t = new RecordingDBLoadTask(owner, true, null, null);
                                ExecuteTask(t);
                            }                            
                            return true;
                        }
                    }
                }

                // This is reached when a download failed or was cancelled, and the fallback runs
                // only if the task was not cancelled and the service is started. ErrorText is set
                // here, but the method still returns true.
                if (!IsCancelled && asc.Started)
                {
                    MediaDBRepairHelper helper = new MediaDBRepairHelper(dev);
                    if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);

                    helper.UnZipMediaLibraryDBFiles(tempDir);
                    ErrorText = "MediaDatabase do not Exists";
                    return true;
                }
            }
            finally
            {
                dev.EndLockRes(AMDeviceResKey.Media);
                owner.EndRead();
                Loger.WriteLine("End Download MediaDB", LogLevel.Verbose);
            }

            // This is reached when the task was cancelled or the service was not started, so the
            // result depends only on whether a database file already exists locally, possibly one
            // left by an earlier run.
            return File.Exists(localDBPath);
        }

        public string DBPath
        {
            get { return localDBPath; }
        }

        /// <summary>
        /// Each read builds a new MediaDB5 over the local copy for major version 5 or later, and
        /// throws NotSupportedException for older versions.
        /// </summary>
        public IMediaDB MediaDB
        {
            get
            {
                AMDevice dev = owner.Device.BaseDevice;
                int iosVersion = dev.Info.ProductVersion.Major;
                if (iosVersion >= 5)
                {
                    return new MediaDB5(dev, localDBPath);
                }

                throw new NotSupportedException(string.Format("Not support Load IOS{0} Media", iosVersion));
            }
        }

    }
}

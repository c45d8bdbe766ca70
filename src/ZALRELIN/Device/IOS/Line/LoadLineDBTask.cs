/*
 * Prepares Line's database for reading. Under a lock on the owner's thread list, OnWork runs
 * GetUserDatabasesTask for the Line resource key with LocalTempPath/UDID as its target path. It
 * then opens a LineDB over the device backup to record the database path and whether the database
 * exists. OnWork returns that existence flag, and callers read DBPath and RootPath once the task
 * has run.
 */
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Line
{
    class LoadLineDBTask : AsyncTask
    {
        private LineManager owner;

        private string dbPath;
        private string rootPath;
        public LoadLineDBTask(LineManager owner, SyncCompletedHandler completed, object userstate)
            : base(completed, userstate)
        {
            this.owner = owner;
        }

        protected override bool OnWork(object userstate)
        {
            bool exists = false;
            // Holding the thread list's SyncRoot keeps this fetch from overlapping other code that
            // locks the same object.
            lock (this.owner.Threads.SyncRoot)
            {
                IOSDevice device = owner.Device;
                AMDevice baseDevice = device.BaseDevice;
                rootPath = device.BackupInfo.FullName;
                string destpath = PathUtils.Combine(
                    IOSConfig.LocalTempPath,
                    baseDevice.UDID);
                GetUserDatabasesTask getDBTask = new GetUserDatabasesTask(owner.Device, AMDeviceResKey.Line, destpath, null, null);

                // LineDB is opened only when the fetch succeeds; otherwise dbPath stays null and
                // OnWork returns false.
                if (ExecuteTask(getDBTask, null, TaskStep.Undefined, 1))
                {
                    using (var db = new LineDB(device.BackupInfo, false))
                    {
                        dbPath = db.DBPath;
                        exists = db.Exists;
                    }
                }
            }
            return exists;
        }

        private bool IsLineDbExist()
        {
            if (!string.IsNullOrEmpty(dbPath))
            {
                FileInfo fi = new FileInfo(dbPath);
                return fi.Exists && fi.Length > 1024;
            }
            return false;
        }

        public string DBPath
        {
            get { return dbPath; }
        }
        public string RootPath
        {
            get { return rootPath; }
        }
    }
}

/*
 * Fetches the Viber databases for a device and checks that the main one is usable. OnWork runs
 * GetUserDatabasesTask for the Viber key with LocalTempPath/UDID as its target, then opens a
 * ViberDB over the backup to learn the database path. Callers read DBPath, PhotoDBPath and
 * RootPath after the task finishes.
 */
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Viber
{
    internal class LoadViberDBTask : AsyncTask
    {
        private ViberManager owner;

        private string dbPath;
        private string rootPath;
        private string photoDBPath;

        public LoadViberDBTask(ViberManager owner, SyncCompletedHandler completed, object userstate)
            : base(completed, userstate)
        {
            this.owner = owner;
        }

        protected override bool OnWork(object userstate)
        {
            bool exists = false;

            AMDevice baseDevice = owner.Device.BaseDevice;

            rootPath = owner.Device.BackupInfo.FullName;

            // PhotoDBPath is set on every run, even when the fetch fails, to
            // LocalTempPath/UDID/Photo/Photos.sqlite.
            photoDBPath = PathUtils.Combine(IOSConfig.LocalTempPath, baseDevice.UDID,"Photo","Photos.sqlite");

            string destpath = PathUtils.Combine(
                        IOSConfig.LocalTempPath,
                        baseDevice.UDID);
            GetUserDatabasesTask getDBTask = new GetUserDatabasesTask(owner.Device, AMDeviceResKey.Viber, destpath, null, null);

            if (ExecuteTask(getDBTask, null, TaskStep.Undefined, 1))
            {
                exists = IsViberDbExist();
            }

            return exists;
        }

        private bool IsViberDbExist()
        {
            using (var db = new ViberDB(owner.Device.BackupInfo, false))
            {
                dbPath = db.DBPath;
            }
           

            FileInfo fi = new FileInfo(dbPath);
            // A file of 1024 bytes or less counts as missing, so a file of exactly 1024 bytes
            // returns false.
            return fi.Exists && fi.Length > 1024;
        }

        public string DBPath
        {
            get { return dbPath; }
        }
        public string PhotoDBPath
        {
            get { return photoDBPath; }
        }
        public string RootPath
        {
            get { return rootPath; }
        }
    }
}

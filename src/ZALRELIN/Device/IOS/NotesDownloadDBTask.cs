/*
 * Brings a local copy of the device's notes database up to date and loads it. NotesDownloadDBTask
 * reuses the copy in the backup folder unless it is missing, empty or older than the parent task's
 * start time. Otherwise it runs GetUserDatabasesTask with a per-device temp folder, then records
 * the file size on the manager. NotesLoadDBTask runs that download, parses the resulting path with
 * NotesDBParseTask, passes the parser's MaxId to the manager, and can run NotesDBRecoveryTask on
 * the same file.
 */
using System;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using System.IO;

namespace ZALRELIN.Device.IOS
{
    class NotesDownloadDBTask : AsyncTask
    {
        NotesManager owner;
        string noteDBPath;
        SyncLoadKind loadKind;
        DateTime parentStartTime;
        public NotesDownloadDBTask(NotesManager owner, SyncLoadKind loadKind, DateTime parentStartTime, SyncCompletedHandler completed, Object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;
            this.parentStartTime = parentStartTime; 
        }

        protected override bool OnWork(Object workUserState)
        {
            AMDevice device = Owner.Device.BaseDevice;
            noteDBPath = GetLocalDBPath(device);

            FileInfo dbFile = new FileInfo(noteDBPath);
            bool download;
            if (dbFile.Exists && dbFile.Length > 0)
            {
                // A copy written before the parent task started counts as stale and is fetched
                // again; a newer one is reused.
                download = dbFile.LastWriteTime < parentStartTime;
            }
            else
            {
                download = true;
            }

            // When no download is needed, the existing non-empty file counts as success.
            bool r = !download;
            if (download)
            {
                string tempDir = Path.Combine(IOSConfig.LocalTempPath, device.UDID);
                GetUserDatabasesTask task = new GetUserDatabasesTask(Owner.Device, AMDeviceResKey.Notes, tempDir, null, null);
                r = ExecuteTask(task, 1.0);
                dbFile.Refresh();
                if (r && !dbFile.Exists)
                {
                    // The fetch succeeded but the file is still absent, so the database is opened
                    // at that path with its last argument true and disposed at once; the refresh
                    // below then lets any file left by that call count.
                    using (INotesDB db = NotesDB.GetDB(noteDBPath, device.Info.ProductVersion, true))
                    {
                    }
                    dbFile.Refresh();
                }
            }

            if (r && dbFile.Exists)
            {
                owner.DBSize = dbFile.Length;
            }

            // Even after a successful fetch, a missing or empty file makes the task fail.
            return r && dbFile.Exists && dbFile.Length > 0;

        }
    

        /// <summary>
        /// Builds the backup-relative path of the notes store for this device; devices with major
        /// version 9 or later use the second identifier instead of the first.
        /// </summary>
        public static string GetLocalDBPath(AMDevice device)
        {
            // all backup file to here
            string backupDir = Path.Combine(ZALRELIN.Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, device.UDID);
            string noteDBPath = Path.Combine(backupDir, device.GetBackupFilePath("ca3bc056d4da0bbf88b5fb3be254f3b7147e639c"));
            if (device.Info.ProductVersion.Major >= 9)
            {
                noteDBPath = Path.Combine(backupDir, device.GetBackupFilePath("4f98687d8ab0d6d1a371110e6b7300f6e465bef2"));
            }
            return noteDBPath;
        }

        public NotesManager Owner
        {
            get { return owner; }
        }

        public string NoteDBPath
        {
            get { return noteDBPath; }
        }
    }

    class NotesLoadDBTask : AsyncTask
    {
        NotesManager owner;
        SyncLoadKind loadKind;
        MobileResLoadWay loadWay;
        public NotesLoadDBTask(NotesManager owner,  SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, Object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;
            this.loadWay = loadWay;
        }


        protected override bool OnWork(object workUserState)
        {
            // ParentTaskStartTime lets the download reuse a database copy written after this task
            // tree started.
            NotesDownloadDBTask task = new NotesDownloadDBTask(owner, loadKind, ParentTaskStartTime, null, null);

            bool run = ExecuteTask(task, 0.95);
            IncStep();
            if (run)
            {
                NotesDBParseTask parse = new NotesDBParseTask(owner, task.NoteDBPath);
               
                run = ExecuteTask(parse, 0.05);
                if (run)
                {
                    // The manager's maximum id is updated only when parsing succeeded.
                    owner.UpdateMaxId(parse.MaxId);                    
                }

                // Recovery runs whenever the download succeeded and the load way includes DBFile,
                // even if parsing failed, and its result does not change the return value.
                if (MobileResLoadWayHelper.IsInclude(loadWay, MobileResLoadWay.DBFile))
                {
                    // recover
                    ExecuteTask(new NotesDBRecoveryTask(owner, task.NoteDBPath));
                }
            }

            return run && base.OnWork(workUserState);
        }

        
    }
}

/*
 * Uploads the local calendar database to the device's Library/Calendar folder as a single
 * LibrarySyncTask. The SQLite -shm and -wal side files are sent along when they exist locally.
 */
using System.IO;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    class CalendarUploadDBTask : CalendarDBTask
    {
        public CalendarUploadDBTask(CalendarManager owner,  SyncCompletedHandler completed, object userState)
            : base(owner, completed, userState)
        {
        }

        protected override bool OnWork(object workUserState)
        {
            bool done = false;

            string shmFile = CalendarDBPath + "-shm";
            string walFile = CalendarDBPath + "-wal";

            List<TransactionTask> tasks;
            tasks = new List<TransactionTask>();
            // The main file is always queued, and side files are added only if present, so a
            // database without them uploads alone.
            tasks.Add(new LibraryUploadTask(CalendarDBPath, @"/../Library/Calendar/Calendar.sqlitedb"));
            if (File.Exists(shmFile))
            {
                tasks.Add(new LibraryUploadTask(shmFile, @"/../Library/Calendar/Calendar.sqlitedb-shm"));
            }
            if (File.Exists(walFile))
            {
                tasks.Add(new LibraryUploadTask(walFile, @"/../Library/Calendar/Calendar.sqlitedb-wal"));
            }
            // When the task is cancelled before syncing, nothing is uploaded and false is
            // returned, but the step still advances.
            if (!IsCancelled)
            {
                LibrarySyncTask task = new LibrarySyncTask(Owner.Device.BaseDevice, tasks);
                done = WaitTaskDone(task);
            }
            IncStep();
            return done;
        }
    }
}

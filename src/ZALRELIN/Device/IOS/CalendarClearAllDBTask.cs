/*
 * Empties the calendar database. It first makes sure the local copy is current by running a
 * download task worth 90% of progress, then clears that copy through CalendarDB, and optionally
 * uploads it back for the last 10%.
 */
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    class CalendarClearAllDBTask : CalendarDBTask
    {
        private bool isUploadDBFile;
        public CalendarClearAllDBTask(CalendarManager owner, bool isUploadDBFile, SyncCompletedHandler completed, object userState)
            : base(owner, completed, userState)
        {
            this.isUploadDBFile = isUploadDBFile;
        }

        protected override bool OnWork(object workUserState)
        {
            bool done = ExecuteTask(new CalendarDownloadDBTask(Owner, SyncLoadKind.skAll, this.ParentTaskStartTime, null, null), null, default(TaskStep), 0.9);
            if (done)
            {
                using (CalendarDB dbHelper = new CalendarDB(Owner.Device.BaseDevice.Info.ProductVersion, this.CalendarDBPath))
                    done &= dbHelper.ClearAll();
                if (isUploadDBFile)
                    done &= ExecuteTask(new CalendarUploadDBTask(this.Owner, null, null), null, default(TaskStep), 0.1);
                // The base OnWork runs only after a successful download, and its result is
                // combined with the clear and upload outcome. A failed download returns false
                // without clearing anything.
                return base.OnWork(workUserState) & done;
            }
            return done;
        }
    }
}

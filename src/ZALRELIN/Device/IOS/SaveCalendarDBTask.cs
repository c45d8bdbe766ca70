/*
 * Writes the owner's calendars and events into a freshly downloaded local database, then
 * optionally uploads it back to the device.
 */
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    class SaveCalendarDBTask : CalendarDBTask
    {
        private bool isUploadDBFile;
        public SaveCalendarDBTask(CalendarManager owner, bool isUploadDBFile, SyncCompletedHandler completed, object userState)
            : base(owner, completed, userState)
        {
            this.isUploadDBFile = isUploadDBFile;
        }

        protected override bool OnWork(object workUserState)
        {
            bool done = false;
            bool downloaded = ExecuteTask(new CalendarDownloadDBTask(Owner, SyncLoadKind.skAll, this.ParentTaskStartTime, null, null), 0.9);
            if (downloaded)
            {
                CalendarDB dbHelper = new CalendarDB(Owner.Device.BaseDevice.Info.ProductVersion, this.CalendarDBPath);
                // Returns true only when the download, save and upload all succeed. With
                // isUploadDBFile false, the result is false even after a successful save.
                if (dbHelper.SaveCalendar(Owner.Calendars, Owner.Events))
                {
                    if (isUploadDBFile)
                        done = ExecuteTask(new CalendarUploadDBTask(this.Owner, null, null), 0.1);
                }
            }
            return done;
        }
    }
}

/*
 * Wraps one Calendar or CalendarEvent as the data item of a SyncItemAsyncTask.
 * CalendarSaveSyncTask.AddTasks files each task's item by type and notifies every task through
 * FireCompleted when the save ends. WithCount is true only when saving an event.
 */
using System;

using ZALRELIN.Device.Base;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Contacts;
using System.Globalization;



namespace ZALRELIN.Device.IOS.Calendars
{
    class CalendarSaveTask : SyncItemAsyncTask, ITransactionAsyncTask
    {
        public CalendarSaveTask(Calendar item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, item)
        {
        }

        public CalendarSaveTask(CalendarEvent item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, item)
        {
        }


        public bool WithCount
        {
            get { return this.Action == SyncItemAction.Save && this.DataItem is CalendarEvent; }
        }
    }
}

/*
 * Scans the directory holding the local calendar database for recoverable events. It adds to the
 * manager's Events list each event that matches neither a loaded event nor a filtered one. The
 * scan runs while the device's calendar resource lock is held, and the finally block releases the
 * lock even if scanning throws. Each scanned item is copied into a BaseCalendarEventRecord before
 * it is compared.
 */
using System;
using System.IO;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Recovery;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    class CalendarDBRecoveryTask : AsyncTask
    {
        private CalendarManager owner;
        private string dbPath;
        private Dictionary<int, CalendarEvent> filtedEvents;
        public CalendarDBRecoveryTask(CalendarManager owner, string dbPath, Dictionary<int, CalendarEvent> filtedEvents)
        {
            this.owner = owner;
            this.dbPath = dbPath;
            this.filtedEvents = filtedEvents;
        }

        protected override bool OnWork(object workUserState)
        {
            owner.Device.BaseDevice.BeginLockRes(AMDeviceResKey.IOS_CALENDAR);
            try
            {
                IOSDBRecover.Scan<DRCalendarEvent>(Path.GetDirectoryName(dbPath), OnScanItem, IOSDBRecover.ScanType.InnerDB, IOSDBRecover.ScanDBType.Calendar);
            }
            finally
            {
                owner.Device.BaseDevice.EndLockRes(AMDeviceResKey.IOS_CALENDAR);
            }
            return true;
        }

        /// <summary>
        /// Returns true on the first event, searching Events and then filtedEvents, whose title,
        /// description, start time and end time all equal the record's. Other fields are ignored,
        /// so an event that differs only in place still counts as a match.
        /// </summary>
        private bool Find(BaseCalendarEventRecord item)
        {
            string title = item.Title;
            string desc = item.Description;
            DateTime startTime = item.StartTime;
            DateTime endTime = item.EndTime;

            foreach (ICalendarEvent cae in owner.Events)
            {
                if (cae.Title == title &&
                    cae.Description == desc &&
                    cae.StartTime == startTime &&
                    cae.EndTime == endTime)
                {
                    return true;
                }
            }
            // filtedEvents is null when the load task skipped parsing after a failed download.
            if (filtedEvents != null)
            {
                foreach (CalendarEvent cae in filtedEvents.Values)
                {
                    if (cae.Title == title &&
                                      cae.Description == desc &&
                                      cae.StartTime == startTime &&
                                      cae.EndTime == endTime)
                    {
                        return true;
                    }   
                }
            }
            return false;
        }

        private void OnScanItem(DRCalendarEvent item, int percent)
        {
            if (item != null)
            {
                BaseCalendarEventRecord record = new BaseCalendarEventRecord();
                item.Fill(record);

                if (!Find(record))
                {
                    CalendarEvent ce = new CalendarEvent(owner, record);
                    owner.Events.ListAdd(ce);
                    ce.AcceptChanges();
                }
            }
            // Progress is reported for every callback, including ones that deliver a null item.
            OnProgress(percent);
        }
    }
}

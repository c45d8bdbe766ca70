/*
 * Runs a calendar load as a task. It downloads the calendar database, forcing a reload when asked,
 * and then advances the step count. When the download succeeds, it passes the owner, the device's
 * OS version and the database path to a parse task before the base task's work runs.
 */
using System;
using ZALRELIN.Device.Android;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    internal class CalendarLoadDBTask<T, T1, T2> : CalendarDBTask
    {
        bool forceReload = false;
        public CalendarLoadDBTask(CalendarManager owner, SyncCompletedHandler completed, bool forceReload)
            : base(owner, completed)
        {
            this.forceReload = forceReload;
        }

        protected override bool OnWork(object workUserState)
        {
            try
            {
                // IncStep below runs whether or not anything was downloaded.
                bool isDownload = DownloadCalanderDB(forceReload);
                IncStep();
                if (isDownload)
                {
                    ExecuteTask(new Syromex.IOSDatabase.Calendars.CalendarDBParseTask<T, T1, T2>((SyromexMM.Core.Calendar.ICalendarManager)owner,
                                                                                                  owner.Device.BaseDevice.OSVersion,
                                                                                                  CalendarDBPath));
                }
                // The && short-circuits, so the base work runs only after a successful download.
                return isDownload&&base.OnWork(workUserState);
            }
            catch (Exception ex)
            {
                // Errors go to the completion handler instead of propagating, and the task reports
                // failure.
                FireCompleted(ex);
                return false;
            }
        }
    }
}

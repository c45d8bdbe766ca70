/*
 * Loads calendars and events into the owner. It downloads the database for 95% of progress, then
 * parses it for 5% using a fixed calendar title as the filter. When the load way includes
 * recovery, it also scans for recoverable events, passing along the events the parse filtered out.
 */
using System.Collections.Generic;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Recovery;

namespace ZALRELIN.Device.IOS
{
    class CalendarLoadDBTask : CalendarDBTask
    {
        private SyncLoadKind loadKind;
        private MobileResLoadWay loadWay;
        public CalendarLoadDBTask(CalendarManager owner, SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
            : base(owner, completed, userState)
        {
            this.loadKind = loadKind;
            this.loadWay = loadWay;
        }

        protected override bool OnWork(object workUserState)
        {
            var done = ExecuteTask(new CalendarDownloadDBTask(this.Owner, this.loadKind, ParentTaskStartTime, null, null), 0.95);
            this.IncStep();
            Dictionary<int, CalendarEvent> filtedEvents = null;
            if (done)
            {
                CalendarDBParseTask ptask = new CalendarDBParseTask(this.Owner, this.CalendarDBPath, "中国节假日");
                ExecuteTask(ptask, 0.05);
                filtedEvents = ptask.FiltedEvents;
            }

            if (MobileResLoadWayHelper.IsInclude(loadWay, MobileResLoadWay.LW_RECOVERY))
            {
                // Recovery runs even when the download failed; in that case filtedEvents is null.
                ExecuteTask(new CalendarDBRecoveryTask(Owner, this.CalendarDBPath, filtedEvents));
            }
            // base.OnWork is evaluated only if the download succeeded.
            return done && base.OnWork(workUserState);
        }
    }
}

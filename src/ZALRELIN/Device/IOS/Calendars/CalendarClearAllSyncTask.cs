/*
 * Asks the device's sync service, through a calendar session, to clear every calendar record on
 * the device. OnClear checks the reply and, when it is accepted, empties the owner's Calendars and
 * Events lists so they match the device. OnWork succeeds only when the request ran, OnClear set
 * finalResult, and base.OnWork succeeds.
 */
namespace ZALRELIN.Device.IOS.Calendars
{
    using System;
    using ZALRELIN.Configuration;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Serialization;

    internal class CalendarClearAllSyncTask : MobileSyncTask
    {
        /// <summary>
        /// Compared with the third element of the reply array to detect a refused clear.
        /// </summary>
        private const string ERROR = "Couldn't clear changes on device";
        private CalendarManager owner;
        private bool finalResult;

        public CalendarClearAllSyncTask(CalendarManager owner, SyncCompletedHandler completed, object userState)
            : base(owner.Device.BaseDevice, completed, userState)
        {
            this.owner = owner;
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = false;

            MobileSyncService syncService = base.SyncService;

            // If the service does not start, no request is sent and result stays false.
            if (syncService.Start())
            {
                using (MobileSyncSession session = syncService.NewCalendarSession)
                {

                    var array = session.SDMessageClearAllRecordsOnDevice;
                    RequestTask task = new RequestTask(syncService,
                        array, OnClear, null);

                    result = ExecuteTask(task);
                }

            }
            // finalResult starts false, so a reply that never reaches OnClear's success branch
            // fails the task. The non-short-circuit & evaluates both flags before base.OnWork.
            return finalResult & result && base.OnWork(workUserState);
        }

        private void OnClear(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.OK)
            {
                NSPropertyList nsArray = e.SyncResult as NSPropertyList;
                if (nsArray != null)
                {
                    var nsArrayList = nsArray.ContentArray;
                    // A reply with at most two elements counts as success and clears the local
                    // lists.
                    if (nsArrayList.Count > 2)
                    {
                        if (nsArrayList[2].ToString().Equals(ERROR))
                        {
                            finalResult = false;
                            return;
                        }
                    }
                    else
                    {
                        finalResult = true;
                        owner.Calendars.ListClear();
                        owner.Events.ListClear();
                    }
                }
            }
        }
    }
}

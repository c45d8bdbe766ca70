/*
 * Represents one Viber call record owned by a ViberManager. It is built either from an existing
 * record or from a caller's fields, and in the second case it is tagged ExtCallType.Viber. Save
 * does not write at once: it queues a SaveViberCallItemTask on the owner's transaction as a
 * delayed commit, so the write happens when the owner commits. ViberCallLogList collects the same
 * unstarted task through GetSaveTask.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Viber;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    internal class ViberCallItem : BaseCalllog<BaseCalllogRecord>, ICallItem
    {
        private ViberManager owner;

        public ViberCallItem(ViberManager owner, BaseCalllogRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        public ViberCallItem(ViberManager owner, int id, string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            this.owner = owner;
            this.Record.id = id;
            this.Record.number = number;
            this.Record.time = time;
            this.Record.duration = duration;
            this.Record.calltype = calltype;
            this.Record.extcalltype = ExtCallType.Viber;
        }

        /// <summary>
        /// Save calllog to db
        /// </summary>
        /// <param name="completed">callback</param>
        /// <param name="userState">user state</param>
        /// <returns>AsyncTask to save</returns>
        public override IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);
            Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            // The task is returned unstarted, so the caller decides whether it runs alone or as
            // part of a MultiAsyncTask.
            return new SaveViberCallItemTask(this, completed, userState);
        }

        public ViberManager Owner
        {
            get { return owner; }
        }
    }
}

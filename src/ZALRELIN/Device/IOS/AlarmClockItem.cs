/*
 * Represents one alarm on an iOS device, built either from given fields for a new alarm or from a
 * record read from the alarm database. Save wraps the item in a save task and queues it on the
 * owning manager's transaction with delayed commit, so nothing reaches the device until that
 * transaction commits.
 */
using System;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.AlarmClocks;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// iOS 设备的闹钟条目类 
    /// </summary>
    internal class AlarmClockItem : BaseAlarmClockItem<BaseAlarmClockRecord>,
         IMobileItemSync
    {
        private AlarmClockManager owner;

        public AlarmClockItem(AlarmClockManager owner, string label, int hour, int minutes,
            AlarmRepeats repeat, bool snooze, bool vibrate)
            : base(label, hour, minutes, repeat, snooze, vibrate)
        {
            this.owner = owner;
        }

        public AlarmClockItem(AlarmClockManager owner, BaseAlarmClockRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        #region implements IMobileItemSync

        public IAsyncTask Save(SyncItemCompletedHandler completed, Object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);
            owner.AddTaskDelayCommit(task);
            return task;
        }

        /// <summary>
        /// Returns the task unqueued so that AlarmClockList.GetSaveTask can gather the tasks of
        /// many items into one batch.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return new SaveAlarmClockItemTask(this, completed, userState);
        }

        #endregion

    }
}

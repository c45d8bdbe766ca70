/*
 * Wraps one iOS reminder record and ties it to the ReminderManager that owns it. New reminders get
 * a random id and current timestamps, while reminders read from the device database are built
 * directly from their stored record. Assign copies the editable fields from another IReminder, and
 * Save queues a SaveReminderTask on the owner's transaction so that it runs when the owner
 * commits.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Reminders;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    class Reminder : BaseIOSReminder, IIOSReminder, IRWIntIdKeyDataItem
    {
        ReminderManager owner;

        public Reminder(ReminderManager owner)
        {
            this.owner = owner;
            // Seeding Random from a fresh Guid hash gives each instance its own sequence. Next()
            // returns a value from 0 up to int.MaxValue - 1, so the first id is never negative.
            this.Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
        }

        internal Reminder(ReminderManager owner, string title, DateTime dueTime)
            : this(owner)
        {
            this.owner = owner;

            this.Title = title;
            this.DueTime = dueTime;
            // Both timestamps get the same DateTime.Now value, so a new reminder starts with
            // AddedTime equal to ModifiedTime.
            this.AddedTime = this.ModifiedTime = DateTime.Now;
        }

        /// <summary>
        /// This constructor does not chain to the owner-only constructor, so the id already stored
        /// in the record is kept and not replaced with a random one.
        /// </summary>
        internal Reminder(ReminderManager owner, BaseIOSReminderRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        #region IMobileAssignable members
        /// <summary>
        /// A source that is not an IReminder is ignored without an error. Id is not copied, so the
        /// target keeps its own identity.
        /// </summary>
        public void Assign(object src)
        {
            IReminder reminder = src as IReminder;
            if (reminder != null)
            {
                this.Title = reminder.Title;
                this.Description = reminder.Description;
                this.AddedTime = reminder.AddedTime;
                this.ModifiedTime = reminder.ModifiedTime;
                this.DueTime = reminder.DueTime;
                this.Priority = reminder.Priority;
                this.List = reminder.List;
                this.Location = reminder.Location;
                this.LocationTitle = reminder.LocationTitle;
                this.Repeat = reminder.Repeat;
                this.RepeatInterval = reminder.RepeatInterval;
                this.RepeatWeekOfMonth = reminder.RepeatWeekOfMonth;
                this.RepeatWeekDay = reminder.RepeatWeekDay;
                this.RepeatDays = reminder.RepeatDays;
                this.EndRepeatTime = reminder.EndRepeatTime;
                this.IsFlagged = reminder.IsFlagged;
            }
        }
        #endregion

        #region IMobileSyncItem members
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);
            this.Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return new SaveReminderTask(this, completed, userState);
        }
        #endregion

        public ReminderManager Owner
        {
            get { return this.owner; }
        }

        #region IRWIntIdKeyDataItem members
        /// <summary>
        /// The setter can be reached only through IRWIntIdKeyDataItem, and it writes straight to
        /// the base Id.
        /// </summary>
        int IRWIntIdKeyDataItem.Id
        {
            set { base.Id = value; }
        }
        #endregion
    }
}

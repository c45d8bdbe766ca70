/*
 * Wraps one calendar and two list collections for an iOS device, and routes their changes through
 * a shared CalendarManager. Calendar.Save and each list's Load and Save do not do the work
 * themselves. They build a task and hand it to the manager's delayed-commit queue, so nothing
 * reaches the device until the manager commits its transaction. Each list tracks a SyncState that
 * is Silent after Reset and becomes Normal or Failure when a load task it created finishes. A
 * list's GetSaveTask bundles only the items that GetChanges reports, one CalendarSaveTask per
 * item, under a single MultiAsyncTask that reports overall completion.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Calendars;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A single calendar whose id is drawn at random in the base constructor and may then be
    /// replaced by a record's values in the other constructors.
    /// </summary>
    internal class Calendar : BaseCalendar<BaseCalendarRecord>, ICalendar
    {
        /// <summary>
        /// The manager whose transaction receives this calendar's save tasks; it is set in every
        /// constructor.
        /// </summary>
        private CalendarManager owner;

        public Calendar(CalendarManager owner)
        {
            this.owner = owner;
            // Random.Next() returns a value from 0 to Int32.MaxValue - 1, so a new calendar gets a
            // non-negative id. Seeding from a new Guid's hash gives each instance its own seed, so
            // two calendars created back to back are unlikely to draw the same id.
            this.Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
        }

        internal Calendar(CalendarManager owner, CalendarEntityRecord record)
            : this(owner)
        {
            this.owner = owner;
            // The chained constructor has already drawn a random id; it is overwritten here with
            // the entity record's id.
            this.Id = record.Id;
            this.Title = record.title;
            this.AccountName = record.title;
            // A calendar built from an entity record is always marked local and non-reminder, with
            // a fixed account type.
            this.AccountType = "LOCAL";
            this.IsLocal = true;
            this.IsReminder = false;
        }

        internal Calendar(CalendarManager owner, BaseCalendarRecord record)
            : this(owner)
        {
            // The whole record is replaced, so the random id that the chained constructor placed
            // in the old record is discarded along with that record.
            this.Record = record;
        }

        public Boolean IsLocal { get; set; }

        public Boolean IsReminder { get; set; }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            // The task is only queued here and runs when the manager commits. The returned task
            // lets the caller follow its progress.
            AsyncTask task = this.GetSaveTask(completed, userState);
            this.owner.AddTaskDelayCommit(task);

            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return new CalendarSaveTask(this, completed, userState);
        }

        public void Assign(Object src)
        {
            // Only Id and Title are copied. A source that is not an ICalendar, including null,
            // leaves this calendar unchanged.
            ICalendar other = src as ICalendar;
            if (other != null)
            {
                this.Id = other.Id;
                this.Title = other.Title;
            }
        }
    }

    /// <summary>
    /// Holds the device's calendars and the sync state of the last load started through this list.
    /// </summary>
    internal class CalendarList : DataItemList<Calendar, ICalendar>, ICalendarList
    {
        private CalendarManager owner;
        private SyncState syncState;

        internal CalendarList(CalendarManager owner)
        {
            this.owner = owner;
        }

        internal void Reset()
        {
            // Silent marks the list as not loaded, and the items are cleared together with it.
            this.syncState = SyncState.Silent;
            this.ListClear();
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Read | MobileSyncMethods.FileRelay | MobileSyncMethods.Backup; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
            internal set { this.syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Add | MobileSyncSupports.Modify; }
        }

        public ICalendar Add()
        {
            // The new calendar is appended with its random id. It reaches the device only once a
            // save is queued and committed.
            Calendar item = new Calendar(this.owner);
            this.Add(item);
            return item;
        }

        public ICalendar Find(Int32 id)
        {
            // A linear scan that returns the first calendar with a matching id, or null when none
            // matches.
            foreach (Calendar item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            MobileSyncTask task = this.GetLoadTask(completed, userState);
            this.owner.AddTaskDelayCommit(task);

            return task;
        }

        public MobileSyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            // Combined delegates are invoked in order, so OnLoad sets SyncState before the
            // caller's completed handler runs. A null completed leaves OnLoad as the only handler.
            return new CalendarLoadSyncTask(this.owner, new SyncCompletedHandler(this.OnLoad) + completed, userState);
        }

        private void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Successed)
            {
                this.syncState = SyncState.Normal;
            }
            else
            {
                this.syncState = SyncState.Failure;
            }
            // The same outcome is also written to the manager's event list.
            this.owner.Events.SyncState = this.syncState;
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            // Same as the three-argument overload, with no per-item callback.
            return this.Save(completed, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = this.GetSaveTask(completed, itemCallback, userState);
            this.owner.AddTaskDelayCommit(task);

            return task;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // Only changed items get a save task. With no changes, the MultiAsyncTask has no
            // children.
            foreach (Calendar item in this.GetChanges())
            {
                task.Add(new CalendarSaveTask(item, itemCallback, userState));
            }
            return task;
        }
    }

    /// <summary>
    /// Holds calendar events in the same way CalendarList holds calendars, and adds a Find that
    /// returns the concrete event type for internal callers.
    /// </summary>
    internal class CalendarEventList : DataItemList<CalendarEvent, ICalendarEvent>, ICalendarEventList
    {
        private SyncState syncState;
        private CalendarManager owner;

        internal CalendarEventList(CalendarManager owner)
        {
            this.owner = owner;
        }
        internal void Reset()
        {
            this.syncState = SyncState.Silent;
            this.ListClear();
        }

        private void OnSaveItems(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Successed)
            {
                this.syncState = SyncState.Normal;
            }
        }
        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Read | MobileSyncMethods.FileRelay | MobileSyncMethods.Backup; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
            internal set { this.syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Add | MobileSyncSupports.Modify; }
        }

        
        public ICalendarEvent Add()
        {
            CalendarEvent item = new CalendarEvent(this.owner);
            this.Add(item);
            return item;
        }

        /// <summary>
        /// The explicit interface member forwards to the public Find, which returns CalendarEvent
        /// rather than the interface.
        /// </summary>
        ICalendarEvent ICalendarEventList.Find(Int32 id)
        {
            return this.Find(id);
        }

        public CalendarEvent Find(Int32 id)
        {
            foreach (CalendarEvent item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            MobileSyncTask task = this.GetLoadTask(completed, userState);
            this.owner.AddTaskDelayCommit(task);

            return task;
        }

        public MobileSyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            // OnLoad is combined ahead of completed, so this list's state is already set when the
            // caller's handler sees the result.
            return new CalendarLoadSyncTask(this.owner, new SyncCompletedHandler(this.OnLoad) + completed, userState);
        }

        private void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Successed)
            {
                this.syncState = SyncState.Normal;
            }
            else
            {
                this.syncState = SyncState.Failure;
            }
            // The same outcome is also written to the manager's calendar list.
            this.owner.Calendars.SyncState = this.syncState;
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return this.Save(completed, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = this.GetSaveTask(completed, itemCallback, userState);
            this.owner.AddTaskDelayCommit(task);

            return task;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // Each changed event is saved through a CalendarSaveTask, the same task type used for
            // calendars.
            foreach (CalendarEvent item in this.GetChanges())
            {
                task.Add(new CalendarSaveTask(item, itemCallback, userState));
            }
            return task;
        }
    }
}

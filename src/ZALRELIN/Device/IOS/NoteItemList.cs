/*
 * Holds the notes of one folder and turns its load and save requests into tasks for the owning
 * manager's transaction. Every note added to the list pushes its id into the manager's maximum id,
 * so later generated ids stay above it. Load wraps a sync-copy load task whose first callback
 * records success or failure in this list's SyncState before the caller's handler runs. Save
 * groups one save task per changed note. Both queue their task with delayed commit instead of
 * starting it.
 */
using System;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>备忘录的集合类。
    /// 实际上iOS设备的备忘录仅有 1层。
    /// </summary>
    class NoteItemList : DataItemList<NoteItem, INoteItem>, INoteItemList
    {
        NoteFolder owner;

        SyncState syncState;

        internal NoteItemList(NoteFolder owner)
        {
            this.owner = owner;
        }

        protected override void OnAddItem(NoteItem item)
        {
            base.OnAddItem(item);

            // Keeps the manager's counter at or above every id seen, e.g. adding a loaded note
            // with id 25 while the counter is 10 makes the next IncId return 26.
            owner.Owner.UpdateMaxId(item.Id);
        }

        internal void Reset()
        {
            this.syncState = SyncState.Unspecified;
            this.ListClear();
        }

        /// <summary>新增数据项。
        /// 数据项的内容及标题需要修改
        /// </summary>
        /// <returns></returns>
        public INoteItem Add(string title, string content)
        {
            NoteItem item = new NoteItem(owner);

            item.Title = title;
            item.Content = content;

            // Both timestamps get the same local time, so added and modified times match on a new
            // note.
            item.AddedTime = item.ModifiedTime = DateTime.Now;
            item.MimeType = "text/plain";

            this.Add(item);
            return item;
        }

        /// <summary>
        /// Unlike Add(title, content) this leaves title, content, times and MIME type at their
        /// defaults; only the id and folder id set by the constructor are filled in.
        /// </summary>
        public INoteItem Add()
        {
            NoteItem item = new NoteItem(owner);
            this.Add(item);
            return item;
        }


        /// <summary>
        /// Linear scan by id that returns null when no note matches; with duplicate ids the first
        /// in list order wins.
        /// </summary>
        public INoteItem Find(int id)
        {
            foreach (NoteItem item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }


        public IAsyncTask Load(SyncCompletedHandler completed,
           object userState)
        {
            MobileSyncTask task = GetLoadTask(completed, userState);
            owner.Owner.AddTaskDelayCommit(task);
            return task;
        }

        public MobileSyncTask GetLoadTask(SyncCompletedHandler completed,
           object userState)
        {
            // Delegate.Combine puts OnLoad before completed, so SyncState is already updated when
            // the caller's handler runs; a null completed leaves OnLoad alone.
            return new NotesLoadSyncTask(owner.Owner,
               (SyncCompletedHandler)Delegate.Combine(
               new SyncCompletedHandler(OnLoad), completed), userState);

        }

        private void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                this.syncState = SyncState.Serialized;
            }
            else
            {
                this.syncState = SyncState.Error;
            }
        }


        public IAsyncTask Save(SyncCompletedHandler completed,
           object userState)
        {
            // Passes no per-item callback, so only the group's completion is reported.
            return Save(completed, null, userState);
        }


        public IAsyncTask Save(SyncCompletedHandler completed,
            SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);

            owner.Owner.AddTaskDelayCommit(task);
            return task;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler completed,
           SyncItemCompletedHandler itemCallback, object userState)
        {
            // Only changed notes contribute, and each note's task also saves that note's
            // attachments; with no changes the group holds no tasks.
            MultiAsyncTask mTask = new MultiAsyncTask(completed, userState);

            foreach (NoteItem item in GetChanges())
            {
                mTask.Add(item.GetSaveTask(itemCallback, userState));
            }

            return mTask;
        }

        public NoteFolder Owner
        {
            get { return this.owner; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.SyncCopy;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return this.syncState;
            }
            internal set
            {
                this.syncState = value;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.SyncSelected | MobileSyncSupports.Customizable;
            }
        }

    }
}

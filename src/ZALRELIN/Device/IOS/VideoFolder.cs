/*
 * A video folder is backed by a playlist record and holds its own video list. It works out whether
 * the folder or its contents must be written to the device. Any add, modify or delete in the video
 * list marks an unchanged folder Modified, so a manager that saves only changed folders still
 * reaches folders where only videos changed. GetSaveTask turns the folder's state into an add,
 * modify or delete transaction task, then appends a save task for each changed video. The
 * IsNewAdded attribute marks a folder not yet stored on the device and is cleared once its add
 * completes.
 */
using System;
using System.Drawing;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class VideoFolder : DataItem<Playlist.PlaylistRecord>, IVideoFolder, IMediaFolder, IBaseFolder, IRenamableTitledObject, ITitledObject, IObjectIdKeyDataItem, IDataItem, IRecoveryDataItem, IMobileItemSync
    {
        private VideoManager owner;
        /// <summary>
        /// Created in both constructors with this folder as parent; its ItemChanged event drives
        /// OnItemsChanged.
        /// </summary>
        private VideoList movies;

        private MediaFolderCategory category;
        private MediaAttributes attrs;
        private MediaCategoryType mediaCate;

        /// <summary>
        /// Used for folders built in code: category folders during a load, with ids 1 to 6, and
        /// user folders added through VideoFolderList.Add, with id 0 and IsNewAdded set.
        /// </summary>
        public VideoFolder(VideoManager owner, long id, string title, MediaFolderCategory category, MediaCategoryType mediaCate, MediaAttributes attrs, MediaFolderKind kind)
        {
            this.owner = owner;
            this.movies = new VideoList(this);
            ((DataItemListInternal) this.movies).ItemChanged += new DataItemChangeEventHandler(this.OnItemsChanged);
            this.category = category;
            this.mediaCate = mediaCate;
            this.attrs = attrs;

            // The title and id live in the playlist record, so Id, Title and Path all read from
            // it.
            this.Record.kind = kind;
            this.Record.Id = id;
            this.Record.Title = title;
        }

        /// <summary>
        /// Wraps an existing playlist record; category is fixed to Podcasts, and mediaCate is left
        /// at its default.
        /// </summary>
        public VideoFolder(VideoManager owner, Playlist.PlaylistRecord playlistInfo)
            : base(playlistInfo)
        {
            this.owner = owner;
            this.movies = new VideoList(this);
            ((DataItemListInternal)this.movies).ItemChanged += new DataItemChangeEventHandler(this.OnItemsChanged);
            // This fixed set leaves out IsNewAdded, so a folder built here counts as already
            // present on the device.
            this.category = MediaFolderCategory.Podcasts;
            this.attrs = MediaAttributes.CanRead | MediaAttributes.CanWrite | MediaAttributes.CanRename | MediaAttributes.CanAddItem | MediaAttributes.CanRemoveItem;
        }

        /// <summary>
        /// Only Add, Modify and Delete actions count; any other action leaves the folder state
        /// alone.
        /// </summary>
        private void OnItemsChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Modify:
                case DataItemAction.Delete:
                    try
                    {
                        // Only an Unchanged folder is promoted; an Added or Deleted folder keeps
                        // its state, so a pending add or delete is not turned into a modify.
                        if (this.ItemState == DataItemState.Unchanged)
                        {
                            this.SetModified();
                        }
                    }
                    catch (Exception exception)
                    {
                        // Errors from SetModified are logged and swallowed, so a change event
                        // never breaks the list operation that raised it.
                        Loger.Error(exception);
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets or clears only the IsNewAdded bit and leaves all other attribute flags as they are.
        /// </summary>
        private void SetNewAdded(bool newAdded)
        {
            if (newAdded)
            {
                this.attrs |= (MediaAttributes.IsNewAdded);
            }
            else
            {
                this.attrs &= ~MediaAttributes.IsNewAdded;
            }
        }
        /// <summary>
        /// The task is handed to the owner's delayed commit rather than started here, so it runs
        /// when the manager commits its transaction.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            AsyncTask a = this.GetSaveTask(callback, userState);
            this.owner.AddTaskDelayCommit(a);
            return a;
        }

        /// <summary>
        /// Example: a folder created by VideoFolderList.Add is Added, so it gets an Add task whose
        /// OnAdded callback clears IsNewAdded. If it is deleted before that add completes, it is
        /// still Deleted with IsNewAdded set, so no device work is queued. Its changes are accepted
        /// locally and success is reported at once.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            MultiAsyncTask multiTask = new MultiAsyncTask(null, null, null, userState);
            DataItemState itemState = this.ItemState;
            if (itemState != DataItemState.Added)
            {
                if (itemState == DataItemState.Deleted)
                {
                    if ((this.attrs & MediaAttributes.IsNewAdded) != MediaAttributes.IsNewAdded)
                    {
                        multiTask.Add(this.GetSaveTask(completed, userState, SyncItemAction.Delete, null));
                    }
                    else
                    {
                        this.AcceptChanges();
                        if (completed != null)
                        {
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
                        }
                    }
                }
                else if (itemState == DataItemState.Modified)
                {
                    // A folder still marked IsNewAdded gets no Modify task, since its pending add
                    // already carries the current record.
                    if ((this.attrs & MediaAttributes.IsNewAdded) != MediaAttributes.IsNewAdded)
                    {
                        multiTask.Add(this.GetSaveTask(completed, userState, SyncItemAction.Modify, null));
                    }
                }
            }
            else
            {
                multiTask.Add(this.GetSaveTask(completed, userState, SyncItemAction.Add, new SyncCompletedHandler(this.OnAdded)));
            }
            // Changed videos are always appended, whatever the folder's own state, so a folder
            // whose only change is in its items still saves them.
            foreach (Video video in this.Items.GetChanges())
            {
                multiTask.Add(video.GetSaveTask(completed, userState));
            }

            return multiTask;
        }

        /// <summary>
        /// Builds one transaction task keyed by the folder Id, with OnSaveWorker as its work step
        /// and onSave as the completion hook.
        /// </summary>
        private SyncItemAsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState, SyncItemAction action, SyncCompletedHandler onSave)
        {
            return new TransactionTask(this.Id, this, new AsyncTaskWorkCallback(this.OnSaveWorker), onSave, userState, completed, action);
        }

        /// <summary>
        /// Returning true reports the folder's work step as successful.
        /// </summary>
        private bool OnSaveWorker(AsyncTask sender, object userState)
        {
            return true;
        }

        /// <summary>
        /// Runs after an Add completes, so later saves treat the folder as existing and issue
        /// Modify or Delete tasks.
        /// </summary>
        private void OnAdded(object sender, SyncCompletedEventArgs e)
        {
            this.SetNewAdded(false);
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.Id; }
        }
        
        public long Id{
            get { return Record.Id; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        /// <summary>
        /// Path is the record title, so VideoFolderList.Find matches folders by title.
        /// </summary>
        public string Path
        {
            get{ return Record.Title;}
        }

        public MediaFolderKind Kind
        {
            get { return Record.kind; }
        }

        public MediaCategoryType MediaCategory
        {
            get { return mediaCate; }
        }

        public MediaFolderCategory Category
        {
            get { return category; }
        }

        public bool IsNewAdded
        {
            get { return ((attrs & MediaAttributes.IsNewAdded) == MediaAttributes.IsNewAdded); }
        }

        public MediaAttributes Attributes
        {
            get { return attrs; }
        }

        public VideoList Items
        {
            get { return this.movies; }
        }
        IVideoList IVideoFolder.Items
        {
            get { return this.Items; }
        }

        public VideoManager Owner
        {
            get { return this.owner; }
        }
    }
}

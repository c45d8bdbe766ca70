/*
 * Device-level media database for one iOS connection. It holds the folder and sync-folder lists, a
 * queue of pending save tasks and the sync state. Synchronize runs Sync on a task: Sync flushes
 * queued writes, reads the on-device database and loads it into the lists. UpdateFolders replaces
 * the queue with one save task per folder and then executes it. ClearAll deletes library tracks
 * and sync-folder contents, then writes the database; afterwards SyncCompleted accepts all changes
 * and sets the state. New folder and item ids come from counters that the Register calls must
 * first raise past the ids already in use.
 */
namespace WPMF.iOS.Device
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading;

    internal class IOSDevice : IMediaDatabase, ISyncable, IDisposable, ISyncCommandHandler, ISyncStatus, ICapabilityInfo, IFormatInfo, IArtworkFormatInfo, ISyncFolderContainer, IFeatureInfo
    {
        /// <summary>
        /// Static, so every instance shares this array, and SupportedFormats hands out this same
        /// array object.
        /// </summary>
        private static string[] _SupportedFormats = new string[] { "", "", "", "", "", "", "", "", "", "", "", "" };
        /// <summary>
        /// Static and rewritten by every Sync run. Whichever device synced last decides the Write
        /// bit that every instance reports.
        /// </summary>
        private static DeviceCapabilities _Capabilities = DeviceCapabilities.Read | DeviceCapabilities.Write;
        private IOSDeviceConnection _Connection;
        private IOSDataItemList _FolderList;
        private IOSSyncFolderList _SyncFolderList;
        private DeviceSyncState _SyncState;
        private IOSMediaStorage _Storage;
        private TaskQueue _TaskQueue;
        private ArtworkFormat[] _ArtworkFormats;
        private ArtworkFormat[] _ThumbnailFormats;
        private object _SyncRoot;
        /// <summary>
        /// Highest ids seen so far. NewFolderId and NewItemId pre-increment them: after
        /// RegisterItemId(7), NewItemId returns 8, then 9.
        /// </summary>
        private int _LastFolderId;
        private int _LastItemId;
        internal int _Revision;

        /// <summary>
        /// The finalizer passes false, so it touches no other managed object, since such objects
        /// may already have been finalized.
        /// </summary>
        ~IOSDevice()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The task queue is cleared only on the explicit Dispose path.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._TaskQueue.Clear();
            }
        }

        public int MaxItemCount
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Always reports success after emptying the queue.
        /// </summary>
        public bool ResetTasks()
        {
            this._TaskQueue.Clear();
            return true;
        }

        public void ClearTasks()
        {
            this._TaskQueue.Clear();
        }

        public BoolItem Save()
        {
            return this.Save(null, null);
        }

        /// <summary>
        /// Runs whatever tasks are queued at this moment and reports through the given callback and
        /// state.
        /// </summary>
        public BoolItem Save(CompletedNotice completed, object state)
        {
            return this._TaskQueue.Execute(completed, state);
        }

        internal void AddTask(BoolItemTask task)
        {
            this._TaskQueue.Enqueue(task);
        }

        public BoolItem Synchronize(CompletedNotice completed, object state)
        {
            BoolItemTask task = this.CreateSyncTask(completed, state);
            // The state is set to Syncing before the task starts, so readers see Syncing as soon
            // as the work is under way.
            this._SyncState = DeviceSyncState.Syncing;
            task.Start();
            return task;
        }

        private BoolItemTask CreateSyncTask(CompletedNotice completed, object state)
        {
            return new BoolItemTask(new TaskMethod(this.Sync), null, completed, state);
        }

        /// <summary>
        /// Three steps: flush pending writes, read the device database, load the content into the
        /// lists. NextStep is called once, between the read and the load.
        /// </summary>
        private bool Sync(BoolItemTask task, object parameter)
        {
            // Refreshes the shared Write capability from the current profile, clearing or setting
            // the bit.
            if (!this._Connection.DeviceInfo.Profile.IsWritable)
            {
                _Capabilities &= ~DeviceCapabilities.Write;
            }
            else
            {
                _Capabilities |= DeviceCapabilities.Write;
            }
            task.StepCount = 3;
            // Flushes queued writes first so the following read sees them on the device.
            task.WaitFor(this._TaskQueue.Flush(null, null));
            IOSDatabaseReadTask readTask = new IOSDatabaseReadTask(this, true, null, null);
            bool result;
            if (task.Run(readTask))
            {
                task.NextStep();
                // The using block disposes the read content after the load, whatever the load
                // returns.
                using (IOSDatabaseContent content = readTask.Result)
                {
                    IOSDatabaseLoadTask loadTask = new IOSDatabaseLoadTask(this, content);
                    result = task.Run(loadTask);
                }
            }
            else
            {
                // On a failed read the state becomes Failed and the folder list's version is
                // bumped, so SyncVersion changes even though nothing was loaded.
                Log.Write(this._Connection.Device.DisplayName + "", LogLevel.Error);
                this._SyncState = DeviceSyncState.Failed;
                ((IVersionedList)this._FolderList).UpdateVersion();
                return false;
            }
            return result;
        }

        public BoolItem Update(CompletedNotice completed, object state)
        {
            return this.Update(completed, null, state);
        }

        public BoolItem Update(CompletedNotice completed, ModifiedNotice modifiedNotice, object state)
        {
            BoolItem result = this.UpdateFolders(completed, modifiedNotice, state);
            return result;
        }

        /// <summary>
        /// ResetTasks first discards everything already queued, including tasks queued earlier
        /// through AddTask. The queue then holds exactly one save task per folder before Save runs
        /// it.
        /// </summary>
        public BoolItem UpdateFolders(CompletedNotice completed, ModifiedNotice modifiedNotice, object state)
        {
            this.ResetTasks();
            foreach (IOSFolder folder in (IEnumerable<IBaseMedia>)this._FolderList)
            {
                this._TaskQueue.Add(folder.CreateSaveTask(modifiedNotice, state));
            }
            return this.Save(completed, state);
        }

        private bool WriteChanges(BoolItemTask task, object parameter)
        {
            bool result = true;
            IOSArtworkWriteTask artworkTask = null;
            ArtworkInfo[] artworkInfos = this._TaskQueue.GetItems<ArtworkInfo>();
            if (artworkInfos.Length > 0)
            {
                artworkTask = new IOSArtworkWriteTask(this._Connection, artworkInfos, null, null);
            }
            ModifiedInfo[] modifiedInfos = this._TaskQueue.GetItems<ModifiedInfo>();
            if (modifiedInfos.Length > 0)
            {
                double weight = 1d;
                if (artworkTask != null)
                {
                    weight = 0.9;
                    artworkTask.Start();
                }
                IOSDatabaseWriteTask writeTask = new IOSDatabaseWriteTask(this._Connection.DeviceInfo, modifiedInfos, this, null, null);
                writeTask.Start();
                result = task.WaitFor(writeTask, weight);
                if (artworkTask != null)
                {
                    result &= task.WaitFor(artworkTask, task.RemainingWeight);
                }
            }
            else if (artworkTask != null)
            {
                result = task.Run(artworkTask, 1d);
            }
            return result;
        }

        private bool SkipTask(BoolItemTask task, object parameter)
        {
            return true;
        }

        /// <summary>
        /// Combining the delegates invokes SyncCompleted before the caller's callback, so the lists
        /// are accepted and the state is set by the time the caller is notified.
        /// </summary>
        public BoolItem ClearAll(CompletedNotice completed, object state)
        {
            BoolItemTask task = new BoolItemTask(new TaskMethod(this.ClearLibrary), null, new CompletedNotice(this.SyncCompleted) + completed, state);
            task.Start();
            return task;
        }

        /// <summary>
        /// Marks every track in library folders as deleted. It then handles valid library sync
        /// folders by flags: Deletable ones are deleted and Clearable ones are emptied, so a folder
        /// with both flags gets both. Last, it writes the database and waits for that write.
        /// </summary>
        private bool ClearLibrary(BoolItemTask task, object parameter)
        {
            foreach (IBaseMedia folder in (IEnumerable<IBaseMedia>)this._FolderList)
            {
                if (((ICategorized)folder).Category == FolderCategory.Library)
                {
                    foreach (IOSTrack track in (IEnumerable)folder.Items)
                    {
                        track.Delete();
                    }
                }
            }
            foreach (IOSSyncFolder folder in (IEnumerable<ISyncFolder>)this._SyncFolderList)
            {
                if (folder.Category == FolderCategory.Library && ((DataChangable<IOSSyncFolder.SyncFolderRecord>)folder).IsValid)
                {
                    if ((folder.Flags & FolderFlags.Deletable) == FolderFlags.Deletable)
                    {
                        folder.Delete();
                    }
                    if ((folder.Flags & FolderFlags.Clearable) == FolderFlags.Clearable)
                    {
                        folder.Items.Clear();
                    }
                }
            }
            // An empty ModifiedInfo array is passed, so no queued per-item changes go with this
            // write. The task's result is the result of waiting on it.
            IOSDatabaseWriteTask writeTask = new IOSDatabaseWriteTask(this._Connection.DeviceInfo, new ModifiedInfo[0], this, null, null);
            writeTask.Start();
            return task.WaitFor(writeTask);
        }

        /// <summary>
        /// On success, accepts changes on both lists and on every folder's items. EnsureFolders
        /// then makes sure a library folder exists again, and the state becomes Synced. Any other
        /// result sets Failed.
        /// </summary>
        private void SyncCompleted(object sender, CompletedEventArgs e)
        {
            if (e.Result == TaskResult.Succeeded)
            {
                this._FolderList.AcceptChanges();
                foreach (IOSFolder folder in (IEnumerable<IBaseMedia>)this._FolderList)
                {
                    folder.Items.AcceptChanges();
                }
                this._SyncFolderList.AcceptChanges();
                foreach (IOSSyncFolder folder in (IEnumerable<ISyncFolder>)this._SyncFolderList)
                {
                    folder.Items.AcceptChanges();
                }
                this._FolderList.EnsureFolders();
                this._SyncState = DeviceSyncState.Synced;
            }
            else
            {
                this._SyncState = DeviceSyncState.Failed;
            }
        }

        public BoolItem Execute(SyncCommand command, CompletedNotice completed, object state)
        {
            switch (command)
            {
                case SyncCommand.Load:
                case SyncCommand.Reload:
                    // Reads the raw field, not the SyncState property, so the ResyncWhenEmpty
                    // override does not force a reload here. Reload behaves like Load and does
                    // nothing once the device is Synced.
                    if (this._SyncState == DeviceSyncState.Synced)
                    {
                        return new ImmediateBoolItem(true, completed, state);
                    }
                    return this.Synchronize(completed, state);

                case SyncCommand.Reset:
                    return this.ClearAll(completed, state);

                default:
                    // Any command other than Load, Reload or Reset throws.
                    throw new ArgumentOutOfRangeException("");
            }
        }

        public BoolItem Cancel(SyncCommand command, CompletedNotice completed, object state)
        {
            return null;
        }

        /// <summary>
        /// Keeps only the maximum, so registering a lower or equal id changes nothing.
        /// </summary>
        public void RegisterFolderId(int id)
        {
            if (id > this._LastFolderId)
            {
                this._LastFolderId = id;
            }
        }

        public int NewFolderId()
        {
            return ++this._LastFolderId;
        }

        public void RegisterItemId(int id)
        {
            if (id > this._LastItemId)
            {
                this._LastItemId = id;
            }
        }

        public int NewItemId()
        {
            return ++this._LastItemId;
        }

        /// <summary>
        /// Each call builds a new GUID, so repeated calls give different ids.
        /// </summary>
        public string NewPersistentId()
        {
            return PersistentId.FromGuid(Guid.NewGuid());
        }

        /// <summary>
        /// Linear search through every folder's items that returns the first track with this
        /// database id, or null.
        /// </summary>
        internal IOSTrack GetTrack(int id)
        {
            foreach (IBaseMedia folder in (IEnumerable<IBaseMedia>)this._FolderList)
            {
                foreach (IOSTrack track in (IEnumerable)folder.Items)
                {
                    if (track.DatabaseId == id)
                    {
                        return track;
                    }
                }
            }
            return null;
        }

        internal IOSTrack GetTrack(string persistId)
        {
            foreach (IBaseMedia folder in (IEnumerable<IBaseMedia>)this._FolderList)
            {
                foreach (IOSTrack track in (IEnumerable)folder.Items)
                {
                    if (string.Equals(track.PersistId, persistId))
                    {
                        return track;
                    }
                }
            }
            return null;
        }

        public ArtworkFormat GetArtworkFormat(Size size)
        {
            return this.GetArtworkFormat(size, this.ArtworkFormats);
        }

        /// <summary>
        /// Picks the supported or compatible format whose padded area is closest to the requested
        /// area. An exact match ends the search at once. With a target of 100x100 (area 10000), a
        /// 96x96 format with Horizontal and Vertical padding of 4 gives 100x100, a difference of 0,
        /// so it is taken immediately. The strict less-than keeps the earlier format on ties.
        /// Returns null when formats is null or no format qualifies.
        /// </summary>
        private ArtworkFormat GetArtworkFormat(Size size, ICollection formats)
        {
            int bestDifference = int.MaxValue;
            int targetArea = size.Width * size.Height;
            ArtworkFormat result = null;
            if (formats == null)
            {
                return null;
            }
            DeviceProfile profile = this._Connection.DeviceInfo.Profile;
            foreach (ArtworkFormat format in formats)
            {
                // The difference is computed for every format but counts only once the format
                // passes the profile check below.
                int difference = Math.Abs((format.Width + format.Padding.Horizontal) * (format.Height + format.Padding.Vertical) - targetArea);
                if (format.IsSupportedBy(profile) || format.IsCompatibleWith(profile))
                {
                    if (difference == 0)
                    {
                        result = format;
                        break;
                    }
                    if (difference < bestDifference)
                    {
                        result = format;
                        bestDifference = difference;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Lock and Unlock must be paired on the same thread. Monitor.Exit without a matching Enter
        /// throws SynchronizationLockException.
        /// </summary>
        public void Lock()
        {
            Monitor.Enter(this._SyncRoot);
        }

        public void Unlock()
        {
            Monitor.Exit(this._SyncRoot);
        }

        internal IOSDeviceConnection Connection
        {
            get
            {
                return this._Connection;
            }
        }

        public object SyncRoot
        {
            get
            {
                return this._SyncRoot;
            }
        }

        public ArtworkFormat[] ArtworkFormats
        {
            get
            {
                // Caches only a non-null result. A null read is retried, and the warning is logged
                // again, on every access.
                if (this._ArtworkFormats == null)
                {
                    this._ArtworkFormats = ArtworkFormatReader.Read(this._Connection.DeviceInfo.Profile.ProductType, this._Connection.DeviceInfo.Profile.ProductVersion, this._Connection.DeviceInfo.Profile);
                    if (this._ArtworkFormats == null)
                    {
                        Log.Write("", LogLevel.Warning);
                    }
                }
                return this._ArtworkFormats;
            }
        }

        public ArtworkFormat[] ThumbnailFormats
        {
            get
            {
                if (this._ThumbnailFormats == null)
                {
                    // Same lazy caching as ArtworkFormats, but read through the overload that
                    // takes no profile argument.
                    this._ThumbnailFormats = ArtworkFormatReader.Read(this._Connection.DeviceInfo.Profile.ProductType, this._Connection.DeviceInfo.Profile.ProductVersion);
                    if (this._ThumbnailFormats == null)
                    {
                        Log.Write("", LogLevel.Warning);
                    }
                }
                return this._ThumbnailFormats;
            }
        }

        internal IOSMediaStorage Storage
        {
            get
            {
                // Created once on first use and then reused for the life of the device.
                if (this._Storage == null)
                {
                    this._Storage = new IOSMediaStorage(this._Connection);
                }
                return this._Storage;
            }
        }

        internal TaskQueue TaskQueue
        {
            get
            {
                return this._TaskQueue;
            }
        }

        public IOSDataItemList Folders
        {
            get
            {
                return this._FolderList;
            }
        }

        IMediaList IMediaDatabase.Folders
        {
            get
            {
                return this._FolderList;
            }
        }

        ISyncFolderList ISyncFolderContainer.SyncFolders
        {
            get
            {
                return this._SyncFolderList;
            }
        }

        public IOSSyncFolderList SyncFolders
        {
            get
            {
                return this._SyncFolderList;
            }
        }

        public int TrackCount
        {
            get
            {
                int count = 0;
                foreach (IOSFolder folder in (IEnumerable<IBaseMedia>)this._FolderList)
                {
                    // Sums ExitsCount of every folder's items, which may differ from the Count
                    // that LibraryTrackCount uses.
                    count += folder.Items.ExitsCount;
                }
                return count;
            }
        }

        public int LibraryTrackCount
        {
            get
            {
                int count = 0;
                // Reading LibraryFolder creates the library folder if it is missing, so this
                // getter can add a folder to the list.
                IOSFolder library = this._FolderList.LibraryFolder;
                if (library != null)
                {
                    count = library.Items.Count;
                }
                return count;
            }
        }

        public DeviceOperations SupportedOperations
        {
            get
            {
                return DeviceOperations.Read | DeviceOperations.Write | DeviceOperations.Delete;
            }
        }

        public DeviceSyncState SyncState
        {
            get
            {
                // Reports Failed instead of Synced when the library loaded empty, storage exists
                // and ResyncWhenEmpty is on. The && short-circuits, so LibraryTrackCount, and any
                // folder creation it causes, runs only when the state is Synced.
                if (this._SyncState == DeviceSyncState.Synced && this.LibraryTrackCount == 0 && this.Storage.Exists && this._Connection.Options.ResyncWhenEmpty)
                {
                    return DeviceSyncState.Failed;
                }
                return this._SyncState;
            }
            internal set
            {
                this._SyncState = value;
            }
        }

        public int SyncVersion
        {
            get
            {
                // The folder list's version is bumped by every change to a folder's track list and
                // by a failed sync read.
                return ((IVersionedList)this._FolderList).Version;
            }
        }

        public DeviceCapabilities Capabilities
        {
            get
            {
                return _Capabilities;
            }
        }

        public string[] SupportedFormats
        {
            get
            {
                return _SupportedFormats;
            }
        }

        public ISyncOptions SyncOptions
        {
            get
            {
                return null;
            }
        }

        public DeviceFeatures Features
        {
            get
            {
                return DeviceFeatures.Folders | DeviceFeatures.Thumbnails | DeviceFeatures.Delete | DeviceFeatures.Rename | DeviceFeatures.Sort;
            }
        }
    }
}

using System;
using System.Collections;
using ZALRELIN.Device.IOS.Medias;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Base of the managers of the device media library (music and media, videos, ringtones,
    /// voice memos). They share the device's one media transaction: save tasks are queued in it
    /// and committed together, and reads of the media database hold its read lock.
    /// </summary>
    internal abstract class MediaManageBase : IMediaCapacitability, IDisposable
    {
        internal IOSDevice device;
        internal SyncState syncState = SyncState.None;

        /// <summary>
        /// The highest artwork id in the device library at the last load; new artwork ids are
        /// generated above it.
        /// </summary>
        internal long maxArtworkId;

        protected MediaManageBase(IOSDevice device)
        {
            this.device = device;
        }

        public IOSDevice Device
        {
            get { return this.device; }
        }

        /// <summary>
        /// The media transaction of the device.
        /// </summary>
        internal MediaTransaction transaction
        {
            get { return this.device.MediaTransaction; }
        }

        /// <summary>
        /// How many save tasks go to the device in one commit batch; -1 sends them all at once.
        /// </summary>
        public virtual int BatchCount
        {
            get { return -1; }
        }

        public virtual MobileResLoadWays LoadWays
        {
            get { return MobileResLoadWays.Device | MobileResLoadWays.Database; }
        }

        /// <summary>
        /// The playlists of the manager; null for a manager that keeps none.
        /// </summary>
        public virtual PlaylistManager PlaylistManager
        {
            get { return null; }
        }

        /// <summary>
        /// Media library managers read, show and write the device media and can export them.
        /// </summary>
        public virtual MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.Show | MediaCapacitability.Getable | MediaCapacitability.Puttable
                    | MediaCapacitability.Import | MediaCapacitability.Export;
            }
        }

        /// <summary>
        /// The media of this manager with the given id, or null.
        /// </summary>
        public abstract PlayableMedia FindMedia(long mediaId);

        /// <summary>
        /// The media of a manager that keeps one flat list of them; a manager that keeps them in
        /// folders has none here.
        /// </summary>
        public virtual IEnumerable GetMedias()
        {
            return new PlayableMedia[0];
        }

        /// <summary>
        /// The device data changed: the next use loads again.
        /// </summary>
        public virtual void MarkDirted()
        {
            this.syncState = SyncState.Dirty;
        }

        /// <summary>
        /// Starts a transaction of the device media transaction, on behalf of this manager (the
        /// commit reads the media database through it).
        /// </summary>
        public bool BeginTransaction()
        {
            MediaTransaction trans = this.transaction;
            trans.MediaManager = this;
            return trans.BeginTransaction();
        }

        public IAsyncTask Commit(SyncCompletedHandler completed, object userState)
        {
            return Commit(this.BatchCount, completed, userState);
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler completed, object userState)
        {
            return this.transaction.Commit(batchCount, completed, userState);
        }

        /// <summary>
        /// Queues a task that runs after the next commit.
        /// </summary>
        public void AddTaskDelayCommit(AsyncTask task)
        {
            this.transaction.AddTaskDelayCommit(task);
        }

        /// <summary>
        /// Takes the read lock of the media transaction (held until EndRead, on the same thread).
        /// </summary>
        public void BeginRead()
        {
            this.transaction.BeginRead();
        }

        public void EndRead()
        {
            this.transaction.EndRead();
        }

        /// <summary>
        /// Leaves the media transaction and forgets the loaded state.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.device != null && this.transaction.MediaManager == this)
            {
                this.transaction.MediaManager = null;
            }
            this.syncState = SyncState.None;
        }
    }
}

/*
 * Represents one playlist record on a device, along with its track list, and assembles the work
 * needed to store it. The constructor creates the track list and subscribes to its state events,
 * so adding, removing or resetting tracks marks a persisted playlist modified, and deleting the
 * playlist clears its tracks. Store builds a composite context through CreateStoreContext and
 * queues it on the device, whereas Synchronize starts a new context at once. Most properties read
 * and write CurrentValue, the record held by the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
    /// <summary>
    /// Playlist item.
    /// </summary>
    internal partial class IOSPlaylist : TrackItemBase<PlaylistRecord>, IPlaylistItem, ISyncItem
    {
        private IOSiPodDevice m_IOSDevice;
        private IOSPlaylistTrackList m_Tracks;
        /// <summary>
        /// Tie-breaker used when the playlist list sorts playlists with equal LastPlayed values.
        /// </summary>
        internal int m_InternalOrderIndex;

        #region Constructors
        internal IOSPlaylist(IOSiPodDevice iosDevice)
        {
            m_IOSDevice = iosDevice;

            // The list receives this playlist as its container and its constructor reads
            // IOSDevice, so it must be created after m_IOSDevice is assigned.
            m_Tracks = new IOSPlaylistTrackList(this);
            ((ISyncStateNotifier)m_Tracks).SynchronizationStateChanged += new SyncStateChangedEventHandler(m_Tracks_SynchronizationStateChanged);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Copies only when source implements IPlaylistItem; any other object leaves the playlist
        /// unchanged. ID, Name and Description are not copied.
        /// </summary>
        public void CopyFrom(object source)
        {
            IPlaylistItem src1 = source as IPlaylistItem;
            if (src1 != null)
            {
                this.Path = src1.Path;
                this.Created = src1.Created;
                this.LastPlayed = src1.LastPlayed;
                this.Modified = src1.Modified;
                this.Type = src1.Type;
                this.VideoCount = src1.VideoCount;
                this.PlayCount = src1.PlayCount;
            }
        }

        /// <summary>
        /// Only Reset, Added and Removed changes matter, and only a Persisted playlist is marked,
        /// so new or deleted playlists keep their state.
        /// </summary>
        void m_Tracks_SynchronizationStateChanged(object sender, SyncStateChangedEventArgs eventData)
        {
            if (eventData.Change == SyncStateChange.Reset || eventData.Change == SyncStateChange.Added || eventData.Change == SyncStateChange.Removed)
            {
                if (this.SyncState == ItemSyncState.Persisted)
                {
                    this.MarkModified();
                }
            }
        }
        /// <summary>
        /// SyncState is read after the base handler has run.
        /// </summary>
        protected override void OnSynchronizationStateChanged(SyncStateChange e)
        {
            base.OnSynchronizationStateChanged(e);

            if (this.SyncState == ItemSyncState.Deleted)
            {
                // Remove all track items
                m_Tracks.Clear();
            }
        }

        #endregion

        #region ITreeViewNodeItem Members

        /// <summary>
        /// Starts a plain context with no response handler and returns it. Nothing in the playlist
        /// is read or changed here.
        /// </summary>
        public ISyncResult Synchronize(SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            SyncContext sc = new SyncContext(syncCompletedHandler, syncArg);
            bool aggregated = sc.Start();
            return sc;
        }

        #endregion

        #region ISyncItem Members

        /// <summary>
        /// Hands the context to the device instead of starting it here.
        /// </summary>
        public ISyncResult Store(SyncItemCompletedHandler syncItemCompletedHandler, object syncArg)
        {
            SyncContext sc = this.CreateStoreContext(syncItemCompletedHandler, syncArg);

            m_IOSDevice.AddActionContext(sc);
            return sc;
        }

        internal SyncContext CreateStoreContext(SyncItemCompletedHandler syncItemCompletedHandler, object syncArg)
        {
            // The outer context has no completion handler. The caller's handler and argument go
            // only to the playlist's own store context.
            CompositeSyncContext sc = new CompositeSyncContext(null, DataItemEditItemContext.StreamNullSyncArg);

            // When the playlist record itself has not changed, only the track list context is
            // added, so track edits are still written.
            if (this.ChangedToProgressOrComplete)
            {
                sc.AddSyncContext(new PlaylistStoreContext(this, syncItemCompletedHandler, syncArg));
            }

            sc.AddSyncContext(m_Tracks.CreateStoreContext(null, null, DataItemEditItemContext.StreamNullSyncArg) as ISyncResult);

            return sc;
        }

        #endregion

        #region Implementation of  IRemoteContainerItem

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public IPlayableTrack CreateMediaItem(string sourcePath, string psDestPath, IMediaTarget target, SyncCompletedHandler psCompletedHandler, out ISyncResult syncContext)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Returns true at the first name that StringUtil.AreEqual matches with its flag set.
        /// Returns false when nothing matches or the sequence is empty.
        /// </summary>
        private static bool IsUnorderedContainer(string nameContainer, IEnumerable<string> names)
        {
            foreach (string name in names)
            {
                if (StringUtil.AreEqual(nameContainer, name, true))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Get the instance of the synced device.
        /// </summary>
        public IOSiPodDevice IOSDevice { get { return m_IOSDevice; } }

        public int ID
        {
            get { return this.CurrentValue.Id; }
            set { this.CurrentValue.Id = value; }
        }

        public string Name
        {
            get { return CurrentValue.Name; }
            internal set { CurrentValue.Name = value; }
        }

        public string Description
        {
            get { return CurrentValue.Description; }
            set { CurrentValue.Description = value; }
        }

        /// <summary>
        /// While the track list is Trusted, the getter returns the number of tracks rather than the
        /// stored value. The setter always writes the stored value, so a read right after a write
        /// can return a different number.
        /// </summary>
        public int PlayCount
        {
            get
            {
                // If the track container hasn't been synced, we return the playcount from the persistent data
                if (m_Tracks.SyncState == ListSyncState.Trusted)
                {
                    return m_Tracks.Count;
                }

                return this.CurrentValue.PlayCount;
            }
            set { this.CurrentValue.PlayCount = value; }
        }

        public int VideoCount
        {
            get { return this.CurrentValue.VideoCount; }
            set { this.CurrentValue.VideoCount = value; }
        }

        public IOSPlaylistTrackList Tracks { get { return m_Tracks; } }

        IPlayableTrackList IPlaylistItem.Tracks { get { return m_Tracks; } }

    }
}

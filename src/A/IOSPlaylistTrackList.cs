/*
 * Holds the tracks of one playlist, or of a device-level smart list when built from the device
 * alone. Add creates a track with the next order index and a device-wide persistent ID before
 * inserting it. Store sorts the tracks, collects the changed ones and queues one composite context
 * on the container's device. ContainerSyncStatus reports Trusted only when a container exists on a
 * device that reports IsJailBroke, and the explicit IPlayableTrackList members forward to the
 * typed list operations.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
    /// <summary>
    /// Items of a playlist.
    /// </summary>
    internal class IOSPlaylistTrackList : DataItemList<IOSPlaylistTrack, IPlayableTrack>, IPlayableTrackList, IAdjustableDataItemList
    {
        private IOSiPodDevice m_IOSDevice;
        private IOSPlaylist m_Container;
        private ListSyncState m_SyncState;
        /// <summary>
        /// Local counter for order indexes; it starts at 0, so the first track added gets 1.
        /// </summary>
        private int m_NextTrackIndex;
        /// <summary>
        /// True only for the device constructor, which leaves m_Container null.
        /// </summary>
        private bool m_SmartListItems;

        #region Constructors
        internal IOSPlaylistTrackList(IOSPlaylist container)
        {
            m_Container = container;
            // Reads container.IOSDevice, so the container must already have its device set.
            m_IOSDevice = container.IOSDevice;
            m_SmartListItems = false;
            m_Container = container;
        }
        /// <summary>
        /// No container is set here, so InternalContainer returns null and ContainerSyncStatus
        /// returns InfoOnly.
        /// </summary>
        internal IOSPlaylistTrackList(IOSiPodDevice iosDevice)
        {
            m_IOSDevice = iosDevice;
            m_SmartListItems = true;
        }
        #endregion

        #region Method
        /// <summary>
        /// Synchronizes contents of this list with that of the device
        /// </summary>
        public ISyncResult Synchronize(SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            // Starts a PlaylistTrackListSyncContext at once with syncRoot false and returns it.
            PlaylistTrackListSyncContext sc = new PlaylistTrackListSyncContext(this, false, syncCompletedHandler, syncArg);
            sc.Start();

            return sc;
        }
        #endregion

        #region Implementation of ITrackItemList
        IPlayableTrack IPlayableTrackList.GetByID(int id)
        {
            return this.GetByID(id);
        }

        public IOSPlaylistTrack GetByID(int id)
        {
            // Linear scan; returns the first track with a matching ID, or null.
            foreach (IOSPlaylistTrack item in this)
            {
                if (item.ID == id)
                {
                    return item;
                }
            }
            return null;
        }

        protected override void OnSynchronizationStateChanged(SyncStateChangedEventArgs e)
        {
            base.OnSynchronizationStateChanged(e);
        }
        #endregion

        #region Implementation of IMainPlayableTrackListEditor

        public ISyncResult Store(SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            // As in the playlist list, the caller's syncArg is passed through here.
            return this.Store(syncCompletedHandler, null, syncArg);
        }

        public ISyncResult Store(SyncCompletedHandler syncCompletedHandler, SyncItemCompletedHandler syncItemCompletedHandler, object syncArg)
        {
            SyncContext sc = this.CreateStoreContext(syncCompletedHandler, syncItemCompletedHandler, syncArg);

            m_Container.IOSDevice.AddActionContext(sc);
            return sc;
        }

        internal SyncContext CreateStoreContext(SyncCompletedHandler syncCompletedHandler, SyncItemCompletedHandler syncItemCompletedHandler, object syncArg)
        {
            // The outer context gets the caller's completion handler and argument. Each changed
            // track gets the per-item handler.
            CompositeSyncContext sc = new CompositeSyncContext(syncCompletedHandler, syncArg);

            // Sort items
            base.ListSort(delegate(IOSPlaylistTrack item1, IOSPlaylistTrack item2)
            {
                // Sorts ascending by LastPlayed with no fill-in, unlike the playlist list. Equal
                // times, such as never-played tracks at MinValue, are ordered by
                // m_InternalOrderIndex.
                DateTime dt1 = item1.LastPlayed;
                DateTime dt2 = item2.LastPlayed;
                int result = dt1.CompareTo(dt2);
                if (result == 0)
                {
                    result = item1.m_InternalOrderIndex.CompareTo(item2.m_InternalOrderIndex);
                }
                return result;
            });

            // Perform store
            IOSPlaylistTrack[] items = this.GetChanges();
            for (int i = 0; i < items.Length; ++i)
            {
                IOSPlaylistTrack item = items[i];
                sc.AddSyncContext(item.CreateStoreContext(syncItemCompletedHandler, syncArg) as ISyncResult);
            }

            return sc;
        }

        public IOSPlaylistTrack Add(IMediaTarget target, string artistName, string collectionName)
        {
            IOSPlaylistTrack newItem = new IOSPlaylistTrack(m_Container, artistName, collectionName, target);
            // Pre-increment: with the counter at 2, the new track gets order index 3.
            newItem.m_InternalOrderIndex = ++m_NextTrackIndex;
            IOSPlaylistTrack item = newItem;
            IOSiPodDevice dev = m_Container.IOSDevice;
            // The ID comes from a counter on the device, so tracks added through this method to
            // different playlists of one device get distinct IDs. With the counter at 41, the new
            // track gets 42.
            item.ID = ++dev.m_NextTrackPersistentId;
            // The ID and order index are both set before the track joins the list.
            this.Add(newItem);
            return newItem;
        }

        #endregion

        #region Implementation of IPlayableTrackList

        IPlayableTrack IPlayableTrackList.Add(IMediaTarget target, string artistName, string collectionName)
        {
            return this.Add(target, artistName, collectionName);
        }

        #endregion

        #region Implementation of  IRemotePlayableTrackList
        public DataFormatVersion FormatVersion { get { return DataFormatVersion.Version40; } }
        public ListSyncState SyncState { get { return m_SyncState; } internal set { m_SyncState = value; } }
        public SyncTrustLevel ContainerSyncStatus
        {
            get
            {
                // A null container gives InfoOnly; otherwise the device's IsJailBroke flag
                // decides.
                return (null != m_Container) && m_Container.IOSDevice.SystemInformation.Container.Properties.IsJailBroke ? SyncTrustLevel.Trusted : SyncTrustLevel.InfoOnly;
            }
        }
        #endregion

        /// <summary>
        /// Parent list.
        /// </summary>
        public IOSPlaylist InternalContainer
        {
            get { return m_Container; }
        }

        public bool SmartListItems
        {
            get { return m_SmartListItems; }
        }

        #region IPlayableTrackList Members


        void IPlayableTrackList.Clear()
        {
            this.Clear();
        }

        bool IPlayableTrackList.Remove(IPlayableTrack item)
        {
            return this.Remove(item);
        }

        void IPlayableTrackList.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }

        IPlayableTrack IPlayableTrackList.get_ElementAt(int index)
        {
            return this[index];
        }

        #endregion

        #region IAdjustableDataItemList Members

        int IAdjustableDataItemList.SyncVersion
        {
            get { return this.SyncVersion; }
        }

        #endregion
    }
}

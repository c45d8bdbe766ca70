/*
 * Holds the device's playlists and turns local edits into queued store work. Synchronize and
 * SynchronizeAll start two different list contexts, while Store builds a composite context through
 * CreateStoreContext and queues it on the device. Before storing, playlists are sorted by
 * last-played time, with a missing time filled in from their tracks, and each changed playlist
 * adds its own composite context. Lookups by ID and by path scan the list linearly, and the
 * explicit IPlaylistItemList members forward to the typed ones.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
    /// <summary>
    /// Items of the root list.
    /// </summary>
    internal partial class IOSPlaylistList : DataItemList<IOSPlaylist, IPlaylistItem>, IPlaylistItemList, IChangeTrackingList, IAdjustableDataItemList
    {
        private IOSiPodDevice m_IOSDevice;
        private ListSyncState m_SyncState;
        private int m_SyncVersion;
        /// <summary>
        /// Starts with AllChanged set, and Reset sets it again; no member here clears it.
        /// </summary>
        private SyncDataInfo m_ChangedFields = new SyncDataInfo();

        #region Constructors
        internal IOSPlaylistList(IOSiPodDevice syncedByDevice)
        {
            m_IOSDevice = syncedByDevice;
            m_ChangedFields.AllChanged = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Synchronizes contents of this list with that of the device
        /// </summary>
        public ISyncResult Synchronize(SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            // The public entry point always passes syncRoot as false; CreateSyncContext lets
            // callers pass true.
            SyncContext sc = this.CreateSyncContext(false, syncCompletedHandler, syncArg);

            bool aggregated = sc.Start();
            return sc;
        } 
        
        public SyncContext CreateSyncContext(bool syncRoot, SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            return new PlaylistListSyncContext(this, syncRoot, syncCompletedHandler, syncArg);
        }

        /// <summary>
        /// Uses PlaylistListSyncAllContext instead of PlaylistListSyncContext, always with syncRoot
        /// false.
        /// </summary>
        public ISyncResult SynchronizeAll(SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            SyncContext sc = this.CreateSyncAllContext(syncCompletedHandler, syncArg);
            bool aggregated = sc.Start();
            return sc;
        }

        public SyncContext CreateSyncAllContext(SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            return new PlaylistListSyncAllContext(this, false, syncCompletedHandler, syncArg);
        }

        /// <summary>
        /// Only sets the flag; the items, SyncState and SyncVersion are left as they are.
        /// </summary>
        public void Reset()
        {
            m_ChangedFields.AllChanged = true;
        }

        public ISyncResult Store(SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            // The caller's syncArg is passed through, with a null per-item handler.
            return this.Store(syncCompletedHandler, null, syncArg);
        }

        public ISyncResult Store(SyncCompletedHandler syncCompletedHandler, SyncItemCompletedHandler syncItemCompletedHandler, object syncArg)
        {
            SyncContext sc = this.CreateStoreContext(syncCompletedHandler, syncItemCompletedHandler, syncArg);

            // Queued on the device instead of being started here.
            m_IOSDevice.AddActionContext(sc);
            return sc;
        }

        public SyncContext CreateStoreContext(SyncCompletedHandler syncCompletedHandler, SyncItemCompletedHandler syncItemCompletedHandler, object syncArg)
        {
            // The caller's completion handler and argument sit on the outer context. The per-item
            // handler and the argument are also passed to each playlist.
            CompositeSyncContext sc = new CompositeSyncContext(syncCompletedHandler, syncArg);

            // Sort items
            base.ListSort(delegate(IOSPlaylist item1, IOSPlaylist item2)
                {
                    // The comparator has a side effect. A playlist whose LastPlayed is MinValue
                    // gets the latest LastPlayed among its tracks written back, and that value
                    // stays after sorting. For example, tracks played at 10:00 and 12:00 give the
                    // playlist 12:00, while a playlist without tracks stays at MinValue.
                    if (item1.LastPlayed == DateTime.MinValue)
                    {
                        if (item1.Tracks != null)
                        {
                            DateTime lastItemPlayed = DateTime.MinValue;
                            foreach (ITrackInfo pc in item1.Tracks)
                            {
                                if (lastItemPlayed < pc.LastPlayed)
                                {
                                    lastItemPlayed = pc.LastPlayed;
                                }
                            }
                            item1.LastPlayed = lastItemPlayed;
                        }
                    }

                    // The same fill-in runs for the second argument, so whichever order the sort
                    // passes the items in, both are handled.
                    if (item2.LastPlayed == DateTime.MinValue)
                    {
                        if (item2.Tracks != null)
                        {
                            DateTime lastItemPlayed = DateTime.MinValue;
                            foreach (ITrackInfo pc in item2.Tracks)
                            {
                                if (lastItemPlayed < pc.LastPlayed)
                                {
                                    lastItemPlayed = pc.LastPlayed;
                                }
                            }
                            item2.LastPlayed = lastItemPlayed;
                        }
                    }

                    // Sorts ascending by time: with A at 12:00 and B at 11:00, B comes first.
                    // Equal times, including playlists never played, fall back to
                    // m_InternalOrderIndex.
                    int result = item1.LastPlayed.CompareTo(item2.LastPlayed);
                    if (result == 0)
                    {
                        result = item1.m_InternalOrderIndex.CompareTo(item2.m_InternalOrderIndex);
                    }
                    return result;
                });

            // Store
            IOSPlaylist[] items = this.GetChanges();
            // Each changed playlist contributes its own composite context, which may hold only its
            // track list store.
            for (int i = 0; i < items.Length; ++i)
            {
                IOSPlaylist item = items[i];
                sc.AddSyncContext(item.CreateStoreContext(syncItemCompletedHandler, syncArg) as ISyncResult);
            }

            return sc;
        }

        #endregion

        #region Implementation of  IDataItemList

        IPlaylistItem IPlaylistItemList.GetByID(int id)
        {
            return this.GetByID(id);
        }
        /// <summary>
        /// Searches item by ID value.
        /// The returned value might be a <c>null</c> value if no matching item can be found.
        /// </summary>
        public IOSPlaylist GetByID(int id)
        {
            // Returns the first playlist whose ID matches, so later duplicates are never returned
            // here, and returns null when none matches.
            foreach (IOSPlaylist item in this)
            {
                if (item.ID == id)
                {
                    return item;
                }
            }
            return null;
        }

        IPlaylistItem IPlaylistItemList.GetByPath(string[] path)
        {
            return this.GetByPath(path);
        }
        public IOSPlaylist GetByPath(string[] path)
        {
            // Compares each playlist's Path with ThreeItemPathEqual and returns the first match,
            // or null.
            foreach (IOSPlaylist item in this)
            {
                if (item.Path.ThreeItemPathEqual(path))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches track item by ID value.
        /// The returned value might be a <c>null</c> value if no matching item can be found.
        /// </summary>
        public IPlaylistItem GetSongByID(int id)
        {
            // Forwards to the three-argument overload with an empty container path and the current
            // time.
            return this.GetSongByID(id, new string[0], DateTime.Now);
        }

        IPlaylistItem IPlaylistItemList.GetSongByID(int id, string[] containerPath, DateTime dateTime)
        {
            return this.GetSongByID(id, containerPath, dateTime);
        }
        #endregion

        /// <summary>
        /// Get the instance of the synced device.
        /// </summary>
        public IOSiPodDevice IOSDevice { get { return m_IOSDevice; } }
        #region Implementation of  IRemoteDataItemList

        public DataFormatVersion FormatVersion { get { return DataFormatVersion.Version40; } }
        public ListSyncState SyncState { get { return m_SyncState; } internal set { m_SyncState = value; } }
        public SyncTrustLevel ContainerSyncStatus
        {
            get
            {
                // Trusted only when a device is present and reports IsJailBroke. A null device
                // gives InfoOnly, because the && check stops before the device is dereferenced.
                return (m_IOSDevice != null) && m_IOSDevice.SystemInformation.Container.Properties.IsJailBroke ? SyncTrustLevel.Trusted : SyncTrustLevel.InfoOnly;
            }
        }
        #endregion

        public SyncDataInfo ChangedFields
        {
            get { return m_ChangedFields; }
        }

        ISyncDataItemChangeInfo IChangeTrackingList.ChangedFields
        {
            get { return m_ChangedFields; }
        }

        #region IDataItemList Members

        void IPlaylistItemList.Clear()
        {
            this.Clear();
        }

        bool IPlaylistItemList.Remove(IPlaylistItem item)
        {
            return this.Remove(item);
        }

        void IPlaylistItemList.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }

        IPlaylistItem IPlaylistItemList.get_ElementAt(int index)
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

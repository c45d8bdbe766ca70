/*
 * Holds the video items of one playlist track. Add creates an item bound to the owning track and
 * inserts it. Store gathers a store context for each changed item into one composite context and
 * queues it on the device, reached through the track and then the playlist. Synchronize starts a
 * TrackVideoListSyncContext at once, and lookups match on track type rather than a numeric ID.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
    /// <summary>
    /// Items of a track.
    /// </summary>
    internal class IOSTrackVideoList : DataItemList<IOSTrackVideo, IVideoItem>, IVideoItemList, IAdjustableDataItemList
    {
        private IOSPlaylistTrack m_Container;
        private ListSyncState m_SyncState;

        /// <summary>
        /// Constructor.
        /// </summary>
        public IOSTrackVideoList(IOSPlaylistTrack container)
        {
            m_Container = container;
        }

        #region Implementation of IVideoItemList

        IVideoItem IVideoItemList.Add(string filePath, string name, string artist, MediaType type)
        {
            return this.Add(filePath, name, artist, type);
        }
        /// <summary>
        /// Add a new data item.
        /// </summary>
        public IOSTrackVideo Add(string filePath, string name, string artist, MediaType type)
        {
            // The new item gets this list's track as its container, so its Order and Store go
            // through the same track.
            IOSTrackVideo result = new IOSTrackVideo(m_Container, filePath, name, artist, type);
            this.Add(result);
            return result;
        }
        #endregion

        #region Implementation of  IMediaItemList

        public ISyncResult Synchronize(SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            TrackVideoListSyncContext sc = new TrackVideoListSyncContext(this, false, syncCompletedHandler, syncArg);
            bool aggregated = sc.Start();
            return sc;
        }

        #endregion

        #region Implementation of  IRemoteDataItemList

        public ISyncResult Store(SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            // Passes the caller's argument through, with no per-item handler.
            return this.Store(syncCompletedHandler, null, syncArg);
        }

        public ISyncResult Store(SyncCompletedHandler syncCompletedHandler, SyncItemCompletedHandler syncItemCompletedHandler, object syncArg)
        {
            SyncContext sc = this.CreateStoreContext(syncCompletedHandler, syncItemCompletedHandler, syncArg);

            // Queued rather than started; the track must have a parent playlist with a device.
            m_Container.Parent.IOSDevice.AddActionContext(sc);
            return sc;
        }

        internal SyncContext CreateStoreContext(SyncCompletedHandler syncCompletedHandler, SyncItemCompletedHandler syncItemCompletedHandler, object syncArg)
        {
            CompositeSyncContext sc = new CompositeSyncContext(syncCompletedHandler, syncArg);

            // There is no sort here, unlike the playlist and track lists; contexts are added in
            // the order GetChanges returns.
            IOSTrackVideo[] items = this.GetChanges();
            for (int i = 0; i < items.Length; ++i)
            {
                IOSTrackVideo item = items[i];
                sc.AddSyncContext(item.CreateStoreContext(syncItemCompletedHandler, syncArg) as ISyncResult);
            }
            return sc;
        }

        public IVideoItem GetByID(object iD)
        {
            // Returns the first item whose boxed TrackType equals iD under object.Equals, or null.
            // The types must match: an item with TrackType 3 is found by a boxed int 3 but not by
            // 3L or "3".
            foreach (IVideoItem item in this)
            {
                if (object.Equals(((ITrackMediaInfo)item).TrackType, iD))
                {
                    return item;
                }
            }
            return null;
        }

        public IOSPlaylistTrack Parent
        {
            get { return m_Container; }
        }

        public DataFormatVersion FormatVersion { get { return DataFormatVersion.Version40; } }
        public ListSyncState SyncState { get { return m_SyncState; } internal set { m_SyncState = value; } }
        public SyncTrustLevel ContainerSyncStatus
        {
            get
            {
                // A null container gives InfoOnly; otherwise the device's IsJailBroke flag
                // decides.
                return (null != m_Container) && m_Container.Parent.IOSDevice.SystemInformation.Container.Properties.IsJailBroke ? SyncTrustLevel.Trusted : SyncTrustLevel.InfoOnly;
            }
        }

        #endregion

        #region IVideoItemList Members


        void IVideoItemList.Clear()
        {
            this.Clear();
        }

        bool IVideoItemList.Remove(IVideoItem item)
        {
            return this.Remove(item);
        }

        void IVideoItemList.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }

        IVideoItem IVideoItemList.get_ElementAt(int index)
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

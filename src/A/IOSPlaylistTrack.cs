/*
 * Represents one track inside a playlist, together with its list of video items. CopyFrom takes
 * general fields from an IPlayableTrack and user flags from an ITrackUserFlags, and a source may
 * supply either or both. Storing builds a composite context that holds the track's own store
 * context when the track changed and always holds the video list's context, and Store queues it on
 * the playlist's device. Deleting the track clears its videos, and some accessors adjust values on
 * the way in or out.
 */
using System;
using ZALRELIN.Device;

namespace A
{
    /// <summary>
    /// Playlist track item.
    /// </summary>
    internal partial class IOSPlaylistTrack : TrackItemBase<PlaylistTrackRecord>, IPlayableTrack, ISyncItem
    {
        private IOSPlaylist m_Container;
        private IOSTrackVideoList m_Videos;
        /// <summary>
        /// Tie-breaker for the track list's sort. IOSPlaylistTrackList.Add sets it from that list's
        /// counter.
        /// </summary>
        internal int m_InternalOrderIndex;

        /// <summary>
        /// The two interface checks are independent, so a source that implements only
        /// ITrackUserFlags still updates the two flags. Other objects change nothing.
        /// </summary>
        public void CopyFrom(object source)
        {
            IPlayableTrack src1 = source as IPlayableTrack;
            if (src1 != null)
            {
                this.Album = src1.Album;
                this.Artist = src1.Artist;
                this.Genre = src1.Genre;
                this.Composer = src1.Composer;
                this.LastPlayed = src1.LastPlayed;
                this.Title = src1.Title;
                this.TotalTime = src1.TotalTime;
                this.TrackCount = src1.TrackCount;
            }

            ITrackUserFlags src2 = source as ITrackUserFlags;
            if (src2 != null)
            {
                this.IsUserDisabled = src2.IsUserDisabled;
                this.IsUserSkipWhenShuffling = src2.IsUserSkipWhenShuffling;
            }
        }

        protected override void OnSynchronizationStateChanged(SyncStateChange e)
        {
            base.OnSynchronizationStateChanged(e);

            // SyncState is read after the base handler has applied the change.
            if (this.SyncState == ItemSyncState.Deleted)
            {
                m_Videos.Clear();
            }
        }

        public ISyncResult Store(SyncItemCompletedHandler syncItemCompletedHandler, object syncArg)
        {
            SyncContext sc = this.CreateStoreContext(syncItemCompletedHandler, syncArg);

            // Goes through the parent playlist's device, so a track needs a container before it
            // can be stored.
            m_Container.IOSDevice.AddActionContext(sc);
            return sc;
        }

        internal SyncContext CreateStoreContext(SyncItemCompletedHandler syncItemCompletedHandler, object syncArg)
        {
            CompositeSyncContext sc = new CompositeSyncContext(null, DataItemEditItemContext.StreamNullSyncArg);

            // An unchanged track still adds the video list context, so video edits are written.
            if (this.ChangedToProgressOrComplete)
            {
                sc.AddSyncContext(new PlaylistTrackStoreContext(this, syncItemCompletedHandler, syncArg));
            }

            sc.AddSyncContext(m_Videos.CreateStoreContext(null, null, DataItemEditItemContext.StreamNullSyncArg) as ISyncResult);

            return sc;
        }

        public IOSPlaylist Parent { get { return m_Container; } }

        public string Album
        {
            get { return this.CurrentValue.Album; }
            // Trailing semicolons are removed, so "Hits;;" is stored as "Hits". Null and empty
            // values are stored unchanged.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    value = value.TrimEnd(';');
                }

                this.CurrentValue.Album = value;
            }
        }

        public string Genre
        {
            get { return this.CurrentValue.Genre; }
            set { this.CurrentValue.Genre = value; }
        }

        public DateTime LastPlayed
        {
            get { return this.CurrentValue.LastPlayed; }
            set { this.CurrentValue.LastPlayed = value; }
        }

        string ITrackInfo.ReleaseYear
        {
            get
            {
                // Formatted with the invariant culture, so the text does not depend on the current
                // locale.
                return this.ReleaseYear.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public int TrackNumber
        {
            get
            {
                // A negative stored number falls back to the container's ID. For example, a stored
                // -1 with container ID 7 reads as 7, and without a container it reads as -1. The
                // setter stores the raw value.
                int value = this.CurrentValue.TrackNumber;
                if (value >= 0)
                {
                    return value;
                }
                else if (this.m_Container != null)
                {
                    return m_Container.ID;
                }
                else
                {
                    return value;
                }
            }
            set { this.CurrentValue.TrackNumber = value; }
        }

        IVideoItemList IPlayableTrack.VideoDetails
        {
            get { return m_Videos; }
        }

        internal IOSTrackVideoList VideoDetails
        {
            get { return m_Videos; }
        }
    }
}

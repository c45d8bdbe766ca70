/*
 * Keeps an in-memory model of the media library on an iOS device and writes its changes back to
 * the device database. A load runs as a queued device task. It opens the media database, reads
 * track, album and artist records, and rebuilds the track folder and the artist, album and genre
 * group folders. Existing playlist objects are kept across the reload, and the playlists are
 * loaded last. A sync marks groups that no live track uses as deleted, then enqueues a database
 * job for each changed track, playlist and group and commits them. A clear reloads, marks
 * everything deleted and commits, and FinishSync then accepts the changes or sets Error.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using ZALRELIN.Device.IOS;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Info;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Tasks;

namespace ZALRELIN.Device.IOS {
#pragma warning disable 1570, 1584, 1591

    internal class DeviceMediaLibrary : MediaLibraryBase, IMediaLibrary, ILibraryLoader, IFileTypeSupport, IThumbnailSupport, ITrackSource, IPlaylistSource, IArtistSource, IAlbumSource, IGenreSource {
        /// <summary>
        /// File-type strings that GetFileTypes returns for the podcast and iTunesU categories, and
        /// that FileTypes returns for the library as a whole.
        /// </summary>
        internal static readonly string[] MEDIA_FILE_TYPES = {
            StringTable.Get(21759), StringTable.Get(21766), StringTable.Get(21773), StringTable.Get(21780),
            StringTable.Get(21787), StringTable.Get(20179), StringTable.Get(21794), StringTable.Get(21801),
            StringTable.Get(21808), StringTable.Get(21815), StringTable.Get(21822), StringTable.Get(21829)
        };

        /// <summary>
        /// Category groups, created the first time Groups is read and reused after that.
        /// </summary>
        DeviceMediaLibraryGroup mGroups;
        MediaRootFolder mFolder;
        MediaRootPlaylist mRootPlaylist;

        /// <summary>
        /// Starts with both flags set. Each LoadDevice run clears or sets MusicSyncEnabled to match
        /// the device.
        /// </summary>
        iPodStatusType mStatus = iPodStatusType.Available | iPodStatusType.MusicSyncEnabled;
        /// <summary>
        /// Group folders for artists, albums and genres. LoadDevice empties and refills them on
        /// every load, and FinishSync empties them after a successful clear.
        /// </summary>
        VirtualMediaFolder mArtistFolder = new VirtualMediaFolder();
        VirtualMediaFolder mAlbumFolder = new VirtualMediaFolder();
        VirtualMediaFolder mGenreFolder = new VirtualMediaFolder();

        public DeviceMediaLibrary(DeviceContext device) : base(device) {
            mFolder = new MediaRootFolder(this);
            mRootPlaylist = new MediaRootPlaylist(this);
        }

        /// <summary>
        /// Load all MediaObject from phone db.
        /// </summary>
        public IDeviceTask LoadMediaLibrary(TaskCallback callback, object data) {
            // Queues the load task on the device access manager, marks the library as Loading and
            // starts the task. The caller gets the same task back to follow its result.
            DeviceTask subTask = LoadMediaLibraryData(callback, data);
            _LoadStatus = LibraryLoadStatus.Loading;
            subTask.Execute();
            return subTask;
        }
        private DeviceTask LoadMediaLibraryData(TaskCallback callback, object data) {
            // LoadDevice is the task body. LoadMediaLibrary executes this task directly, while
            // ClearMediaLibrary puts it first in a sequence.
            DeviceTask subTask = new DeviceTask(new TaskBody(LoadDevice), null, callback, data);
            _Device.AccessManager.Enqueue(subTask);
            return subTask;
        }

        /// <summary>
        /// Synchronized locks on this instance, and ClearAll locks the same way, so a load and a
        /// clear never run at the same time on one library.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool LoadDevice(DeviceTask task, object data) {
            _LoadStatus = LibraryLoadStatus.Loading;
            task.Progress = 6;
            if (!_Device.DeviceManager.Device.IsMusicSyncEnabled) {
                mStatus &= ~iPodStatusType.MusicSyncEnabled;
            } else {
                mStatus |= iPodStatusType.MusicSyncEnabled;
            }
            // Starts opening the media database through the DB helper, because the reader task
            // invoked next reads from it.
            task.StartInvoke(_DBHelper.OpenMediaDB(null, TaskData.Empty));

            MediaReaderTask reader = new MediaReaderTask(this, true, null, TaskData.Empty);
            // If the reader task fails, the folders are left untouched, the status becomes Error
            // and the method returns false.
            if (task.Invoke(reader)) {
                task.Done();

                Loger.Write(string.Format("{0}:: {1}", _Device.DeviceInfo.DisplayName, "Loading media"), LogLevel.Info);

                // Playlist objects live in the track folder too. They are set aside before the
                // folder is cleared, so the same instances can be put back after the reload
                // instead of being rebuilt from records.
                Dictionary<long, MediaObject> oldPlaylistMap = new Dictionary<long, MediaObject>();
                Dictionary<long, MediaObject> oldPodcastPlaylistMap = new Dictionary<long, MediaObject>();

                // Walks the folder backwards and picks out entries whose Type carries the
                // MediaPlaylist or PodcastPlaylist flag. Dictionary.Add throws if two such entries
                // share an Id.
                for (int i = mFolder.Count - 1; i >= 0; i--) {
                    MediaObject m = ((MediaObject)mFolder[i]);
                    if ((m.Type & ObjectType.MediaPlaylist) == ObjectType.MediaPlaylist) {
                        oldPlaylistMap.Add(m.Id, m);
                    }
                    if ((m.Type & ObjectType.PodcastPlaylist) == ObjectType.PodcastPlaylist) {
                        oldPodcastPlaylistMap.Add(m.Id, m);
                    }
                }
                // The track folder is cleared under its SyncRoot, like every later change to it in
                // this method. The group folders are cleared without that lock.
                lock (mFolder.SyncRoot) {
                    mFolder.ListClear();
                }
                mAlbumFolder.ListClear();
                mArtistFolder.ListClear();
                mGenreFolder.ListClear();

                task.Done();

                // Per-load id maps that let AddGroup create at most one group per id in each
                // folder. The values stored are always null; only the keys matter.
                Dictionary<long, string> artistIdMap = new Dictionary<long, string>();
                Dictionary<long, string> albumIdMap = new Dictionary<long, string>();
                Dictionary<long, string> genreIdMap = new Dictionary<long, string>();

                base.LoadInternal();

                // AddLine here and RemoveLine in the finally block bracket the reading work, so
                // the line is removed even when reading throws.
                _Device.DeviceManager.AddLine(AMDeviceResKey.MediaLibrary);

                try {
                    // The reader is disposed once records are read. If it did not open, no records
                    // are read, yet the library is still marked Loaded, with empty folders.
                    using (MediaReader mediaReader = reader.Reader) {
                        if (mediaReader.Opened) {
                            // All eight categories are requested in a single read, so the track
                            // list takes every category the library handles.
                            MediaCategoryType categories = MediaCategoryType.Audio | MediaCategoryType.Video | MediaCategoryType.Podcast | MediaCategoryType.iTunesU
                                | MediaCategoryType.MusicVideo | MediaCategoryType.TVShow | MediaCategoryType.Audiobook | MediaCategoryType.HomeVideo;
                            ICollection<MediaObject.MediaRecord> mediaRecords = mediaReader.ReadSongItems(categories);
                            ICollection<MediaGroup.GroupRecord> albumRecords = mediaReader.ReadAlbums();
                            ICollection<MediaGroup.GroupRecord> artistRecords = mediaReader.ReadArtists();
                            _RecordingFolder = mediaReader.GetRecordingFolder();

                            task.Done();

                            lock (mFolder.SyncRoot) {
                                // Artist groups get an empty feed URL, while album groups keep
                                // their record's FeedURL.
                                foreach (MediaGroup.GroupRecord record in artistRecords) {
                                    AddGroup(record.Id, record.Title, string.Empty, artistIdMap, mArtistFolder, MediaGroupType.Artist);
                                }
                                foreach (MediaGroup.GroupRecord record in albumRecords) {
                                    AddGroup(record.Id, record.Title, record.FeedURL, albumIdMap, mAlbumFolder, MediaGroupType.Album);
                                }

                                // A record whose Id matches a kept playlist object is skipped, so
                                // that object is re-added below instead of being duplicated. Every
                                // other record becomes a new MediaObject marked as newly added.
                                // Its genre group is built from the track's GenreId, since genres
                                // are not read as separate records.
                                foreach (MediaObject.MediaRecord record in mediaRecords) {
                                    if (!oldPodcastPlaylistMap.ContainsKey(record.Id) && !oldPlaylistMap.ContainsKey(record.Id)) {
                                        MediaObject m = new MediaObject(this, record);

                                        mFolder.ListAdd(m);
                                        m.SetNewAdded();

                                        AddGroup(record.GenreId, record.Genre, record.FeedURL, genreIdMap, mGenreFolder, MediaGroupType.Genre);
                                    }
                                }
                            } //! lock

                            task.Done();

                            // Kept playlist objects are re-added unless Detached, and each also
                            // contributes its artist, album and genre groups. The id maps stop a
                            // group from being created a second time. Example: a kept playlist
                            // with AlbumId 12, whose album record was already read, adds nothing
                            // to the album folder.
                            lock (mFolder.SyncRoot) {
                                foreach (MediaObject m in oldPlaylistMap.Values) {
                                    if (m.State != ObjectState.Detached) {
                                        mFolder.ListAdd(m);

                                        AddGroup(m.ArtistId, m.Artist, m.FeedUrl, artistIdMap, mArtistFolder, MediaGroupType.Artist);
                                        AddGroup(m.AlbumId, m.Album, m.FeedUrl, albumIdMap, mAlbumFolder, MediaGroupType.Album);
                                        AddGroup(m.GenreId, m.Genre, m.FeedUrl, genreIdMap, mGenreFolder, MediaGroupType.Genre);
                                    }
                                }
                                foreach (MediaObject m in oldPodcastPlaylistMap.Values) {
                                    if (m.State != ObjectState.Detached) {
                                        mFolder.ListAdd(m);

                                        AddGroup(m.ArtistId, m.Artist, m.FeedUrl, artistIdMap, mArtistFolder, MediaGroupType.Artist);
                                        AddGroup(m.AlbumId, m.Album, m.FeedUrl, albumIdMap, mAlbumFolder, MediaGroupType.Album);
                                        AddGroup(m.GenreId, m.Genre, m.FeedUrl, genreIdMap, mGenreFolder, MediaGroupType.Genre);
                                    }
                                }
                            } // !lock

                            // Playlists are loaded only after the track folder is complete, and
                            // only when the reader opened.
                            task.Invoke(mRootPlaylist.LoadPlaylists(false));
                        }

                        task.Done();
                        // Bumping the folder version gives SyncVersion a new value after each
                        // completed load.
                        _LoadStatus = LibraryLoadStatus.Loaded;

                        ((IVersioned)mFolder).UpdateVersion();
                    }
                } finally {
                    _Device.DeviceManager.RemoveLine(AMDeviceResKey.MediaLibrary);
                    // OnLibraryLoaded runs in the finally block, so it also fires when reading
                    // throws, with whatever the folders hold at that point.
                    OnLibraryLoaded();

                    if (Loger.Contain(LogLevel.Debug)) {
                        Loger.Write(string.Format(StringTable.Get(21606), _Device.DeviceInfo.DisplayName, mFolder.Count), LogLevel.Debug);
                    }
                    Loger.Write(string.Format("{0}:: {1}", _Device.DeviceInfo.DisplayName, "Media loaded OK"), LogLevel.Info);
                }
            } else {
                _LoadStatus = LibraryLoadStatus.Error;
                Loger.Write(string.Format("{0}:: {1}", _Device.DeviceInfo.DisplayName, "Error loading media"), LogLevel.Info);
            }
            // Returns true only when the load reached Loaded. An exception thrown inside the try
            // still propagates once the finally block has run.
            return _LoadStatus == LibraryLoadStatus.Loaded;
        }

        /// <summary>
        /// Adds a group only when name is neither null nor empty and its id is not yet in
        /// statusMap. Example: two tracks with GenreId 5 and the same genre name give one genre
        /// group. A track with GenreId 5 and an empty name gives none and does not record the id,
        /// so a later track with GenreId 5 and a name still creates the group.
        /// </summary>
        private void AddGroup(long id, string name, string feedUrl, Dictionary<long, string> statusMap, VirtualMediaFolder folder, MediaGroupType type) {
            if (!string.IsNullOrEmpty(name)) {
                if (!statusMap.ContainsKey(id)) {
                    statusMap.Add(id, null);

                    MediaGroupFlags flags = MediaGroupFlags.None;
                    MediaGroup group = new MediaGroup(id, name, type, flags, feedUrl);
                    folder.Add(group);
                    group.SetNewAdded();
                }
            }
        }

        /// <summary>
        /// Both overloads end in SyncMediaLibraryData; this one passes no parent task.
        /// </summary>
        public IDeviceTask SyncMediaLibrary(TaskCallback callback, object data) {
            return SyncMediaLibrary(callback, (ParentTask)null, data);
        }
        public IDeviceTask SyncMediaLibrary(TaskCallback callback, ParentTask task, object data) {
            IDeviceTask taskInner = SyncMediaLibraryData(callback, task, data);
            return taskInner;
        }
        /// <summary>
        /// Runs directly rather than as a device task. It prepares the sync, marks unused artist
        /// and album groups deleted, then queues one DB job per changed track, playlist, album
        /// group and artist group, in that order, and commits. Only the track jobs receive the
        /// parent task and data.
        /// </summary>
        public IDeviceTask SyncMediaLibraryData(TaskCallback callback, ParentTask task, object data) {
            PrepareSync();
            // Must run before GetChanges is called on the group folders, so the groups it deletes
            // are among the changes queued below.
            RemoveUnusedGroups();

            MediaObject m;
            MediaObject[] objs;
            objs = mFolder.GetChanges();
            for (int i = 0; i < objs.Length; i++) {
                m = objs[i];
                _DBHelper.Enqueue(m.SyncMediaObjectData(task, data));
            }

            MediaPlaylist p;
            MediaPlaylist[] plists;
            plists = mRootPlaylist.GetChanges();
            for (int i = 0; i < plists.Length; i++) {
                p = plists[i];
                _DBHelper.Enqueue(p.SyncMediaPlaylistData(null, TaskData.Empty));
            }

            MediaGroup group;
            MediaGroup[] groups;
            groups = mAlbumFolder.GetChanges();
            for (int i = 0; i < groups.Length; i++) {
                group = groups[i];
                _DBHelper.Enqueue(group.SyncMediaGroupData(null, TaskData.Empty));
            }
            MediaGroup[] groups2;
            groups2 = mArtistFolder.GetChanges();
            for (int i = 0; i < groups2.Length; i++) {
                group = groups2[i];
                _DBHelper.Enqueue(group.SyncMediaGroupData(null, TaskData.Empty));
            }

            return CommitData(callback, data);
        }

        /// <summary>
        /// Marks artist and album groups that are no longer used by any track as deleted.
        /// </summary>
        private void RemoveUnusedGroups() {
            // One map holds both album and artist groups, keyed by Id, and each group starts at
            // UsageCount 0. When two groups share an id, the first one seen is the one that gets
            // counted.
            Dictionary<long, MediaGroup> map = new Dictionary<long, MediaGroup>();
            foreach (IMediaGroupItem o in (IEnumerable<IMediaGroupItem>)mAlbumFolder) {
                MediaGroup group = (MediaGroup)o;
                if (!map.ContainsKey(group.Id)) {
                    group.UsageCount = 0;
                    map.Add(group.Id, group);
                }
            }
            foreach (IMediaGroupItem o in (IEnumerable<IMediaGroupItem>)mArtistFolder) {
                MediaGroup group = (MediaGroup)o;
                if (!map.ContainsKey(group.Id)) {
                    group.UsageCount = 0;
                    map.Add(group.Id, group);
                }
            }
            // Each track that is not Deleted adds one to its album group and one to its artist
            // group. Example: album 7 used by two live tracks ends at 2 and stays. Artist 9, used
            // only by a deleted track, stays at 0 and is deleted below.
            foreach (IMediaItem o in (IEnumerable<IMediaItem>)mFolder) {
                MediaObject m = (MediaObject)o;
                if (m.State != ObjectState.Deleted) {
                    MediaGroup group;
                    if (map.TryGetValue(m.AlbumId, out group)) {
                        group.UsageCount += 1;
                    }
                    if (map.TryGetValue(m.ArtistId, out group)) {
                        group.UsageCount += 1;
                    }
                }
            }
            foreach (MediaGroup group in map.Values) {
                if (group.UsageCount == 0) {
                    group.Delete();
                }
            }
        }

        /// <summary>
        /// Reloads the library first so that ClearAll works on what the device database currently
        /// holds, then runs ClearAll. The sequence reports to the callback.
        /// </summary>
        public IDeviceTask ClearMediaLibrary(TaskCallback callback, object data) {
            TaskSequence sequence = new TaskSequence(callback, data);
            sequence.Add(LoadMediaLibraryData(null, TaskData.Empty));
            sequence.Add(new DeviceTask(new TaskBody(ClearAll), TaskData.Empty));
            sequence.Execute();
            return sequence;
        }

        /// <summary>
        /// Deletes all tracks, playlists and groups from the iphone/ipod/ipad.
        /// NOTE: Called in separated thread
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool ClearAll(DeviceTask task, object data) {
            // Items are marked with Delete first, so that the GetChanges calls below return them
            // as changes.
            foreach (IMediaItem o in (IEnumerable<IMediaItem>)mFolder) {
                MediaObject m = (MediaObject)o;
                m.Delete();
            }
            foreach (IMediaPlaylist o in (IEnumerable<IMediaPlaylist>)mRootPlaylist) {
                MediaPlaylist p = (MediaPlaylist)o;
                p.Delete();
                // Each playlist's entries are deleted along with the playlist itself.
                foreach (IPlaylistEntry e in (IEnumerable<IPlaylistEntry>)p.Entries) {
                    MediaPlaylistEntry entry = (MediaPlaylistEntry)e;
                    entry.Delete();
                }
            }
            foreach (IMediaGroupItem o in (IEnumerable<IMediaGroupItem>)mAlbumFolder) {
                MediaGroup group = (MediaGroup)o;
                group.Delete();
            }
            foreach (IMediaGroupItem o in (IEnumerable<IMediaGroupItem>)mArtistFolder) {
                MediaGroup group = (MediaGroup)o;
                group.Delete();
            }

            // Jobs are queued groups first, then tracks, then playlists, which differs from the
            // order used in SyncMediaLibraryData.
            PrepareSync();

            MediaGroup group2;
            MediaGroup[] groups;
            groups = mAlbumFolder.GetChanges();
            for (int i = 0; i < groups.Length; i++) {
                group2 = groups[i];
                _DBHelper.Enqueue(group2.SyncMediaGroupData(null, TaskData.Empty));
            }
            MediaGroup[] groups2;
            groups2 = mArtistFolder.GetChanges();
            for (int i = 0; i < groups2.Length; i++) {
                group2 = groups2[i];
                _DBHelper.Enqueue(group2.SyncMediaGroupData(null, TaskData.Empty));
            }

            MediaObject m2;
            MediaObject[] objs;
            objs = mFolder.GetChanges();
            for (int i = 0; i < objs.Length; i++) {
                m2 = objs[i];
                _DBHelper.Enqueue(m2.SyncMediaObjectData(null, TaskData.Empty));
            }

            MediaPlaylist p2;
            MediaPlaylist[] plists;
            plists = mRootPlaylist.GetChanges();
            for (int i = 0; i < plists.Length; i++) {
                p2 = plists[i];
                _DBHelper.Enqueue(p2.SyncMediaPlaylistData(null, TaskData.Empty));
            }
            // The commit finishes through FinishSync, which sets the final load status.
            return task.StartInvoke(CommitData(new TaskCallback(FinishSync), TaskData.Empty));
        }

        /// <summary>
        /// On success, the change tracking of tracks and playlists is accepted and the group
        /// folders are emptied; on any other result the status becomes Error. The versions of both
        /// folders are bumped in either case.
        /// </summary>
        private void FinishSync(object sender, TaskEventArgs args) {
            if (args.Result == TaskResult.Done) {
                mFolder.AcceptChanges();
                mRootPlaylist.AcceptChanges();
                mArtistFolder.Clear();
                mAlbumFolder.Clear();
                mGenreFolder.Clear();
                _LoadStatus = LibraryLoadStatus.Loaded;
            } else {
                _LoadStatus = LibraryLoadStatus.Error;
            }
            ((IVersioned)mFolder).UpdateVersion();
            ((IVersioned)mRootPlaylist).UpdateVersion();
        }

        #region Implements IMediaLibrary

        /// <summary>
        /// Open always completes at once. Load completes at once when already Loaded and otherwise
        /// starts a load. Clear reloads and then clears. Any other action throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public IDeviceTask PerformAction(LibraryAction action, TaskCallback callback, object data) {
            switch (action) {
                case LibraryAction.Open:
                    return new CompletedTask(true, callback, data);
                case LibraryAction.Load:
                    if (_LoadStatus == LibraryLoadStatus.Loaded) {
                        return new CompletedTask(true, callback, data);
                    }
                    return LoadMediaLibrary(callback, data);
                case LibraryAction.Clear:
                    return this.ClearMediaLibrary(callback, data);
                default:
                    throw new ArgumentOutOfRangeException(StringTable.Get(4555));
            }
        }
        /// <summary>
        /// No action is reverted; every action returns null.
        /// </summary>
        public IDeviceTask RevertAction(LibraryAction action, TaskCallback callback, object data) {
            return null;
        }

        public override MediaObject FindMediaObject(long id) {
            return mFolder.FindById(id);
        }
        public override IEnumerable GetMediaObjects() {
            return mFolder;
        }

        /// <summary>
        /// The switch matches single values, so an unknown category or a combination of flags falls
        /// to the default and gets an empty array.
        /// </summary>
        public string[] GetFileTypes(MediaCategoryType category) {
            switch (category) {
                case MediaCategoryType.Audio:
                case MediaCategoryType.Audiobook:
                    return AudioFileTypes.Extensions;
                case MediaCategoryType.Podcast:
                case MediaCategoryType.iTunesU:
                    return MEDIA_FILE_TYPES;
                case MediaCategoryType.Video:
                case MediaCategoryType.MusicVideo:
                case MediaCategoryType.TVShow:
                case MediaCategoryType.HomeVideo:
                    return VideoFileTypes.Extensions;
                default:
                    return new string[0];
            }
        }
        /// <summary>
        /// mediaType is consulted only for podcast and iTunesU, where Audio gives an audio
        /// thumbnail and anything else keeps Video. Every other category not listed also gets
        /// Video. Example: Podcast with MediaType.Video gives a video spec, and Audiobook gives an
        /// audio spec whatever mediaType is.
        /// </summary>
        public ThumbnailSpec GetThumbnailSpec(MediaType mediaType, MediaCategoryType category) {
            MediaType type = MediaType.Video;
            switch (category) {
                case MediaCategoryType.Audio:
                case MediaCategoryType.Audiobook:
                    type = MediaType.Audio;
                    break;
                case MediaCategoryType.Podcast:
                case MediaCategoryType.iTunesU:
                    if (mediaType == MediaType.Audio) {
                        type = MediaType.Audio;
                    }
                    break;
                case MediaCategoryType.Video:
                case MediaCategoryType.MusicVideo:
                case MediaCategoryType.TVShow:
                case MediaCategoryType.HomeVideo:
                    type = MediaType.Video;
                    break;
            }
            // The size comes from the device screen, and the quality is always High.
            return ThumbnailFactory.Create(_Device.DeviceInfo.ScreenSize, type, ThumbnailQuality.High);
        }
        public ThumbnailSpec DefaultThumbnailSpec {
            get { return ThumbnailFactory.Create(_Device.DeviceInfo.ScreenSize, MediaType.Video, ThumbnailQuality.High); }
        }
        public string[] FileTypes {
            get { return MEDIA_FILE_TYPES; }
        }

        /// <summary>
        /// Created on first access and reused after that, so its categories reflect the device's
        /// supported types at that moment.
        /// </summary>
        internal DeviceMediaLibraryGroup Groups {
            get {
                if (mGroups == null) {
                    mGroups = new DeviceMediaLibraryGroup(this);
                }
                return mGroups;
            }
        }
        IMediaLibraryGroupCollection IMediaLibrary.Groups {
            get { return Groups; }
        }
        public ITrackFolder Tracks {
            get { return mFolder; }
        }
        public IPlaylistFolder Playlists {
            get { return mRootPlaylist; }
        }
        public override MediaRootPlaylist RootPlaylist {
            get { return mRootPlaylist; }
        }
        public IGroupFolder Artists {
            get { return mArtistFolder; }
        }
        public IGroupFolder Albums {
            get { return mAlbumFolder; }
        }
        public IGroupFolder Genres {
            get { return mGenreFolder; }
        }
        /// <summary>
        /// The track folder's version, bumped after each completed load and after each clear
        /// commit.
        /// </summary>
        public int SyncVersion {
            get { return ((IVersioned)mFolder).Version; }
        }
        public iPodStatusType Status {
            get { return mStatus; }
        }

        #endregion
    }
}

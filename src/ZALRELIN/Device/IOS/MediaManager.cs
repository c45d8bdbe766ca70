/*
 * Keeps the in-memory media library of an iOS device (playable media, playlists, and album, artist
 * and genre lists) and moves it to and from the device's media database through async tasks. Load
 * queues LoadWorker on the device's media sync scheduler. The worker waits on pending commits,
 * reads the database through a MediaDBLoadTask and rebuilds every list while keeping locally
 * changed items, then loads playlists. GetSaveTask deletes albums and artists no live media uses,
 * puts a save task for each changed item into one transaction and commits it. ClearAll chains a
 * load with LoadForClear, which deletes everything and commits; OnClearAll then settles syncState,
 * which PrepareSave reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;

using ZALRELIN.Common;
using ZALRELIN.Conversion;
using ZALRELIN.Device.IOS.Medias;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class MediaManager : MediaManageBase, IMediaLibManager, IMobileResManager, IMobileListSync, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability, IMobilePrepareSaveSync
    {
        private const MobileSyncMethods mobileSyncMethods = MobileSyncMethods.List | MobileSyncMethods.ReadDB | MobileSyncMethods.WriteDB;
        /// <summary>
        /// Null until the Categories getter first runs and builds it.
        /// </summary>
        private MediaCategoryList categories;

        private PlayableMediaList medias;
        private PlaylistManager playlists;


        /// <summary>
        /// Together with albums and genres below, emptied and refilled on every load. Genres are
        /// never deleted or queued for save here, only rebuilt.
        /// </summary>
        private MusicCategoryList artists = new MusicCategoryList();
        private MusicCategoryList albums = new MusicCategoryList();
        private MusicCategoryList genres = new MusicCategoryList();

        /// <summary>
        /// Starts as Read|Write; each LoadWorker run clears or restores Write from the device's
        /// SupportAirTraffic flag.
        /// </summary>
        private MobileSyncSupports syncSupports = MobileSyncSupports.Read | MobileSyncSupports.Write;

        /// <summary>
        /// Extensions for Podcast and iTunesU; SupportFileExtensions and GetSupportFileExtensions
        /// return this same array, not a copy.
        /// </summary>
        internal static string[] supportFileExtensions = new string[]{
            "mp4", "3gp", "m4v","mov",
            "m4p","mp3","m4a","aac","wav","aif","m4r", "m4b", "alac"};

        /// <summary>
        /// Only media and playlists are created here; the category list is built lazily and the
        /// album, artist and genre lists at field initialisation.
        /// </summary>
        public MediaManager(IOSDevice device)
            :base(device)
        {
            medias = new PlayableMediaList(this);
            playlists = new PlaylistManager(this, MediaType.Audio | MediaType.Video,
                    MediaCategoryType.PlayableMask);
        }

        #region IMediaList Members

        /// <summary>
        /// Sets Syncing right after queuing and before Start, so callers see Syncing at once,
        /// before the scheduler runs the worker.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback,
            object userState)
        {
            AsyncTask task = GetLoadTask(callback, userState);
            syncState = SyncState.Syncing;
            task.Start();
            return task;
        }

        /// <summary>
        /// Builds the task and registers it with the device's MediaSyncScheduler without starting
        /// it, so ClearAll can chain it inside a MultiAsyncTask.
        /// </summary>
        private AsyncTask GetLoadTask(SyncCompletedHandler callback,
            object userState)
        {
            AsyncTask task = new AsyncTask(LoadWorker, null, callback, userState);
            this.device.MediaSyncScheduler.Add(task);
            return task;
        }

        /// <summary>
        /// Synchronized locks on this instance, so LoadWorker and LoadForClear, which carries the
        /// same attribute, cannot run at the same time on one manager.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private bool LoadWorker(AsyncTask task, object userState)
        {
            syncState = SyncState.Syncing;
            task.StepCount = 6;

            // Re-read on every load, so Write support follows the device's current
            // SupportAirTraffic value.
            if(!device.BaseDevice.Info.SupportAirTraffic)
            {
                syncSupports &= ~MobileSyncSupports.Write;
            }
            else
            {
                syncSupports |= MobileSyncSupports.Write;
            }

            // The database read below starts only after the task from
            // transaction.WaitCommitTaskDone is done.
            task.WaitTaskDone(transaction.WaitCommitTaskDone(null, null));

            MediaDBLoadTask mediaDBLoadTask = new MediaDBLoadTask(this, null, null);
            // If the database load task fails, the lists are left untouched and control drops to
            // the end, which sets Failed and returns false.
            if (task.ExecuteTask(mediaDBLoadTask))
            {
                task.IncStep();
                Loger.WriteLine(device.DeviceInfo.DisplayName+" MediaManage Begin Load");
                // Changed media flagged Local or iTunesU are pulled aside by Id before the list is
                // cleared. Records with the same Id are then skipped from the database, so an
                // in-memory pending item wins over its device copy. Both dictionaries use Add, so
                // two listed media with the same Id and flag would throw here.
                Dictionary<Int64, PlayableMedia> iTunesItems = new Dictionary<Int64, PlayableMedia>();
                Dictionary<Int64, PlayableMedia> iTunesULibItems = new Dictionary<Int64, PlayableMedia>();
                // A media flagged both Local and iTunesU lands in both dictionaries; the iTunesU
                // pass further down skips ids already in iTunesItems, so it is added back once.
                for (int i = medias.Count-1; i >= 0; i--)
                {
                    PlayableMedia media = (PlayableMedia)medias[i];
                    if ((media.Attributes & PlayableMediaAttributes.Local) == PlayableMediaAttributes.Local
                        && media.ItemState != DataItemState.NotChanged)
                    {
                        iTunesItems.Add(media.Id, media);
                    }
                    if ((media.Attributes & PlayableMediaAttributes.iTunesU) == PlayableMediaAttributes.iTunesU
                        && media.ItemState != DataItemState.NotChanged)
                    {
                        iTunesULibItems.Add(media.Id, media);
                    }
                }

                // Cleared under SyncRoot so code locking SyncRoot never sees a half-cleared list.
                lock (medias.SyncRoot)
                {
                    medias.ListClear();
                }

                albums.ListClear();
                artists.ListClear();
                genres.ListClear();
                task.IncStep();

                // Record which category ids already have an entry during this load; only the keys
                // matter, the values stay null.
                Dictionary<Int64, string> artistDict = new Dictionary<Int64, string>();
                Dictionary<Int64, string> albumDict = new Dictionary<Int64, string>();
                Dictionary<Int64, string> genreDict = new Dictionary<Int64, string>();

                // The read and the MediaSync resource lock cover the whole rebuild and are
                // released in finally, on success or failure.
                BeginRead();
                device.BaseDevice.BeginLockRes(AMDeviceResKey.MediaSync);
                try
                {
                    using (Medias.IMediaDB mdb = mediaDBLoadTask.MediaDB)
                    {
                        if (mdb.Exists)
                        {
                            // VoiceMemo is requested only below OS major version 15: a device
                            // reporting 14 gets voice memos, one reporting 15 or higher does not.
                            MediaCategoryType categoryTypes = MediaCategoryType.PlayableMask | MediaCategoryType.Ringtone;
                            if (device.DeviceInfo.OSVersionCode.Major < 15)
                            {
                                categoryTypes |= MediaCategoryType.VoiceMemo;
                            }
                            ICollection<PlayableMedia.MediaRecord> mediaRecords = mdb.GetMedias(categoryTypes);
                            ICollection<MusicCategory.CategoryRecord> albumRecords = mdb.GetAlbums();
                            ICollection<MusicCategory.CategoryRecord> artistRecords = mdb.GetArtists();

                            maxArtworkId = mdb.GetMaxArtworkId();
                            task.IncStep();

                            lock (medias.SyncRoot)
                            {
                                // Artists and albums come from their own record lists, while
                                // genres are gathered only from media records and pending items.
                                foreach (MusicCategory.CategoryRecord record in artistRecords)
                                {
                                    CheckAddCategory(record.id, record.title, string.Empty, artistDict,
                                        artists, AudioCategoryType.Artist);
                                }

                                foreach (MusicCategory.CategoryRecord record in albumRecords)
                                {
                                    CheckAddCategory(record.id, record.title, record.feedUrl, albumDict,
                                        albums, AudioCategoryType.Album);
                                }

                                foreach (PlayableMedia.MediaRecord record in mediaRecords)
                                {
                                    // Database copies of media held aside above are skipped, so
                                    // the pending in-memory item replaces them.
                                    if (!iTunesULibItems.ContainsKey(record.Id) && !iTunesItems.ContainsKey(record.Id))
                                    {
                                        PlayableMedia media = new PlayableMedia(this, record);
                                        this.medias.ListAdd(media);
                                        // A record fresh from the database is accepted at once so
                                        // it starts with no pending change.
                                        media.AcceptChanges();

                                        CheckAddCategory(record.GenreId, record.Genre, record.FeedURL, genreDict,
                                            genres, AudioCategoryType.Genre);
                                    }
                                }
                            }
                            task.IncStep();

                            lock (medias.SyncRoot)
                            {
                                // Pending local items are put back and give their artist, album
                                // and genre an entry if no entry with that id was added earlier in
                                // this load.
                                foreach (KeyValuePair<Int64, PlayableMedia> pair in iTunesItems)
                                {
                                    if (pair.Value.ItemState != DataItemState.NotChanged)
                                    {
                                        medias.ListAdd(pair.Value);

                                        CheckAddCategory(pair.Value.ArtistId, pair.Value.Artist, pair.Value.FeedURL, artistDict,
                                            artists, AudioCategoryType.Artist);

                                        CheckAddCategory(pair.Value.AlbumId, pair.Value.Album, pair.Value.FeedURL, albumDict,
                                            albums, AudioCategoryType.Album);

                                        CheckAddCategory(pair.Value.GenreId, pair.Value.Genre, pair.Value.FeedURL, genreDict,
                                            genres, AudioCategoryType.Genre);
                                    }
                                }

                                foreach (KeyValuePair<Int64, PlayableMedia> pair in iTunesULibItems)
                                {
                                    if (pair.Value.ItemState != DataItemState.NotChanged && !iTunesItems.ContainsKey(pair.Key))
                                    {
                                        medias.ListAdd(pair.Value);

                                        CheckAddCategory(pair.Value.ArtistId, pair.Value.Artist, pair.Value.FeedURL, artistDict,
                                            artists, AudioCategoryType.Artist);

                                        CheckAddCategory(pair.Value.AlbumId, pair.Value.Album, pair.Value.FeedURL, albumDict,
                                            albums, AudioCategoryType.Album);

                                        CheckAddCategory(pair.Value.GenreId, pair.Value.Genre, pair.Value.FeedURL, genreDict,
                                            genres, AudioCategoryType.Genre);
                                    }
                                }
                            }
                        }
                        // Outside the mdb.Exists check, so playlists still load when no database
                        // exists; the media lists then stay empty and the load still ends as
                        // Synced.
                        task.IncStep();

                        // Runs inside the using block, before the database object is disposed.
                        task.ExecuteTask(this.playlists.GetLoadTask(SyncLoadKind.IOS));
                    }

                    syncState = SyncState.Synced;
                    this.medias.IncVersion();
                    return true;
                }
                catch (Exception)
                {
                    // The exception is rethrown after setting Failed; finally still releases the
                    // lock and ends the read.
                    syncState = SyncState.Failed;
                    Loger.WriteLine(device.DeviceInfo.DisplayName + " MediaManage Load Error");
                    throw;
                }
                finally
                {
                    device.BaseDevice.EndLockRes(AMDeviceResKey.MediaSync);
                    EndRead();

                    if (Loger.Contain(LogLevel.Debug))
                    {
                        Loger.WriteLine(string.Format("{0} MediaManage Load Count({1})",
                            device.DeviceInfo.DisplayName, medias.Count), LogLevel.Debug);
                    }

                    Loger.WriteLine(device.DeviceInfo.DisplayName + " MediaManage End Load");
                }
            }

            // Reached only when the database load task failed, so this always returns false.
            syncState = SyncState.Failed;
            Loger.WriteLine(device.DeviceInfo.DisplayName + " MediaManage Load Error");

            return (syncState == SyncState.Synced);
        }

        /// <summary>
        /// Adds a category only when its name is non-empty and its id is new for this load. An
        /// empty name is skipped without recording the id, so a later entry with that id and a name
        /// can still add it. For example, id 7 seen as "A" and then as "B" keeps only "A". The kind
        /// is always None.
        /// </summary>
        private void CheckAddCategory(Int64 cateId, string name, string feedUrl, Dictionary<Int64,string> dict,
            MusicCategoryList list, AudioCategoryType categoryType)
        {
            if (!string.IsNullOrEmpty(name) && !dict.ContainsKey(cateId))
            {
                dict.Add(cateId, null);

                AudioCategoryKind categoryKind = AudioCategoryKind.None;

                MusicCategory category = new MusicCategory(cateId, name, categoryType, categoryKind, feedUrl);
                list.Add(category);
                // Accepted right away so a category rebuilt from loaded data does not look like a
                // new item.
                category.AcceptChanges();
            }
        }

        /// <summary>
        /// Same as the fuller overload but without a per-item callback.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return GetSaveTask(allCompleted, itemCompleted, userState);
        }

        /// <summary>
        /// BeginTransaction comes first so every task added below joins the transaction committed
        /// at the end. Only media, playlists, albums and artists are saved; genres are not.
        /// </summary>
        public IAsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted,
            object userState)
        {
            BeginTransaction();

            // Must run before the change lists are read, so albums and artists it deletes are
            // included in the save.
            CheckUnusedCategories();

            foreach (PlayableMedia item in medias.GetChanges())
            {
                transaction.AddTask(item.GetSaveTask(itemCompleted, userState));
            }
            foreach (Playlist item in playlists.GetChanges())
            {
                transaction.AddTask(item.GetSaveTask(null, null));
            }

            foreach (MusicCategory item in albums.GetChanges())
            {
                transaction.AddTask(item.GetSaveTask(null, null));
            }
            foreach (MusicCategory item in artists.GetChanges())
            {
                transaction.AddTask(item.GetSaveTask(null, null));
            }

            return Commit(-1, allCompleted, userState);
        }

        /// <summary>
        /// Counts how many non-deleted media use each album and artist, then deletes those with a
        /// count of zero. For example, album 5 used by two live media gets 2 and is kept; an album
        /// used only by deleted media gets 0 and is deleted. Counts are reset to 0 here, so earlier
        /// values never carry over.
        /// </summary>
        private void CheckUnusedCategories()
        {
            Dictionary<long, MusicCategory> categoryDict = new Dictionary<long, MusicCategory>();
            foreach (MusicCategory category in this.albums)
            {
                if (!categoryDict.ContainsKey(category.Id))
                {
                    category.RefCount = 0;
                    categoryDict.Add(category.Id, category);
                }
            }
            foreach (MusicCategory category in this.artists)
            {
                if (!categoryDict.ContainsKey(category.Id))
                {
                    category.RefCount = 0;
                    categoryDict.Add(category.Id, category);
                }
            }

            // Media already marked Deleted do not count, so a category used only by media being
            // deleted goes away in the same save.
            foreach (PlayableMedia media in this.medias)
            {
                if (media.ItemState != DataItemState.Deleted)
                {
                    MusicCategory cate;
                    if (categoryDict.TryGetValue(media.AlbumId, out cate))
                        cate.RefCount++;

                    if (categoryDict.TryGetValue(media.ArtistId, out cate))
                        cate.RefCount++;
                }
            }

            foreach (MusicCategory cate in categoryDict.Values)
            {
                if (cate.RefCount == 0)
                    cate.Delete();
            }
        }

        /// <summary>
        /// Adds a fresh load and then LoadForClear to one MultiAsyncTask, so the clear works on
        /// current device contents; the completed callback goes to that multi-task.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            MultiAsyncTask multiTask = new MultiAsyncTask(completed, userState);
            multiTask.Add(GetLoadTask(null, null));
            multiTask.Add(new AsyncTask(LoadForClear, null));
            multiTask.Start();

            return multiTask;
        }

        /// <summary>
        /// Marks every media, playlist, playlist item, album and artist deleted, then saves albums
        /// and artists, then media, then playlists in one transaction. It blocks until the commit
        /// is done, and OnClearAll handles the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool LoadForClear(AsyncTask task, object userState)
        {
            foreach (IPlayableMedia media in medias)
            {
                ((PlayableMedia)media).Delete();
            }
            foreach (Playlist list in this.playlists)
            {
                list.Delete();
                foreach (PlaylistItem item in list.Items)
                {
                    item.Delete();
                }
            }

            foreach (IAudioCategory category in albums)
            {
                ((MusicCategory)category).Delete();
            }
            foreach (IAudioCategory category in artists)
            {
                ((MusicCategory)category).Delete();
            }

            BeginTransaction();

            foreach (MusicCategory item in albums.GetChanges())
            {
                transaction.AddTask(item.GetSaveTask(null, null));
            }
            foreach (MusicCategory item in artists.GetChanges())
            {
                transaction.AddTask(item.GetSaveTask(null, null));
            }

            foreach (PlayableMedia media in medias.GetChanges())
            {
                transaction.AddTask(media.GetSaveTask(null, null));
            }
            foreach (Playlist item in playlists.GetChanges())
            {
                transaction.AddTask(item.GetSaveTask(null, null));
            }

            return task.WaitTaskDone(Commit(OnClearAll, null));
        }

        /// <summary>
        /// On success the deletions are accepted and the category lists emptied. Versions rise
        /// either way, so anyone comparing versions sees a change after a failed clear too.
        /// </summary>
        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Successful)
            {
                medias.AcceptChanges();
                playlists.AcceptChanges();

                artists.ListClear();
                albums.ListClear();
                genres.ListClear();

                syncState = SyncState.Synced;
            }
            else
            {
                syncState = SyncState.Failed;
            }

            medias.IncVersion();
            playlists.IncVersion();
        }
        #endregion

        #region IMobilePrepareSaveSync Members

        /// <summary>
        /// Sync gets a task already done with true. Protection reloads only when the last load did
        /// not end as Synced. Clear wipes the library. Any other value throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Sync:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Protection:
                    if (this.syncState == SyncState.Synced)
                        return new DummyAsyncTask(true, completed, userState);
                    else
                        return Load(completed, userState);
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
            }

            throw new ArgumentOutOfRangeException("Purpose");
        }

        /// <summary>
        /// Returns null for every purpose.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        public override PlayableMedia FindMedia(Int64 mediaId)
        {
            return medias.Find(mediaId);
        }

        public override IEnumerable GetMedias()
        {
            return medias;
        }

        #region IMediaLibManager

        /// <summary>
        /// Video categories use VideoManager's list, Music and AudioBook use MusicManager's,
        /// Podcast and iTunesU use this class's. Ringtone, VoiceMemo and any other type get an
        /// empty array.
        /// </summary>
        public string[] GetSupportFileExtensions(MediaCategoryType category)
        {
            switch (category)
            {
                case MediaCategoryType.Movie:
                case MediaCategoryType.MusicVideo:
                case MediaCategoryType.TVShow:
                case MediaCategoryType.HomeVideo:
                    return VideoManager.supportFileExtensions;
                case MediaCategoryType.Music:
                case MediaCategoryType.AudioBook:
                    return MusicManager.supportFileExtensions;
                case MediaCategoryType.Podcast:
                case MediaCategoryType.iTunesU:
                    return supportFileExtensions;
            }

            return new string[0];
        }

        /// <summary>
        /// The target defaults to Video. Podcast and iTunesU stay Audio only for an audio source,
        /// and types not listed, such as Ringtone, stay Video. The parameters are always built with
        /// the device screen size and the iPhone platform id.
        /// </summary>
        public IEncodeParams GetEncodeParams(MediaType sourceMediaType, MediaCategoryType toCategory)
        {
            MediaType targetMediaType = MediaType.Video;

            switch (toCategory)
            {
                case MediaCategoryType.Music:
                case MediaCategoryType.AudioBook:
                    targetMediaType = MediaType.Audio;
                    break;
                case MediaCategoryType.Movie:
                case MediaCategoryType.MusicVideo:
                case MediaCategoryType.TVShow:
                case MediaCategoryType.HomeVideo:
                    targetMediaType = MediaType.Video;
                    break;
                case MediaCategoryType.Podcast:
                case MediaCategoryType.iTunesU:
                    if (sourceMediaType == MediaType.Audio)
                    {
                        targetMediaType = MediaType.Audio;
                    }
                    break;
            }

            return 
                EPEncodeParams.Build(device.DeviceInfo.ScreenSize, targetMediaType, MobilePlatformID.iPhone);
        }

        /// <summary>
        /// Always video parameters, whatever the category.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get
            {
                return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Video, MobilePlatformID.iPhone);
            }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
        }
        #endregion

        #region IMobileResManager

        /// <summary>
        /// Built on first access from the device's supported categories at that moment; later calls
        /// return the same list.
        /// </summary>
        internal MediaCategoryList Categories
        {
            get
            {
                if (categories == null)
                {
                    categories = new MediaCategoryList(this);
                }

                return categories;
            }
        }

        IMediaCategoryList IMediaLibManager.Categories
        {
            get
            {
                return this.Categories;
            }
        }


        public IPlayableMediaList Medias
        {
            get
            {
                return this.medias;
            }
        }

        public IPlaylists Playlists
        {
            get
            {
                return this.playlists;
            }
        }

        public override PlaylistManager PlaylistManager
        {
            get { return playlists; }
        }

        public IAudioCategoryList Artists
        {
            get
            {
                return this.artists;
            }
        }

        public IAudioCategoryList Albums
        {
            get
            {
                return this.albums;
            }
        }

        public IAudioCategoryList Genres
        {
            get
            {
                return this.genres;
            }
        }

        #endregion

        #region IMobileSyncManager Members

        /// <summary>
        /// Taken from the media list, whose version rises after each successful load and after each
        /// clear attempt.
        /// </summary>
        public int SyncVersion
        {
            get
            {
                return this.medias.SyncVersion;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return syncSupports; }
        }
        #endregion


    }
}

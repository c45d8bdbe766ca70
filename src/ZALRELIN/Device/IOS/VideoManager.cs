/*
 * A VideoManager keeps the in-memory video library of one iOS device. It also holds the artist,
 * album and genre lists derived from that library. Loading reads the device media database and
 * rebuilds six system category folders, then files each video record under its category folder.
 * Videos added or updated locally and not yet saved are carried over the reload. Saving gathers
 * changed folders, and through them changed videos, into one transaction task and commits it.
 * ClearAll reloads, deletes user folders and all videos, then saves. Callers see progress through
 * syncState and SyncVersion.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Medias;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Conversion;
using WUL.Localization;

namespace ZALRELIN.Device.IOS
{
    internal class VideoManager : MediaManageBase, IVideoManager, IMediaCategoryManager
    {
        /// <summary>
        /// Rebuilt on every load; the six system folders from AddCategoryFolders come first, in a
        /// fixed order.
        /// </summary>
        private VideoFolderList folderList;

        /// <summary>
        /// These category lists are rebuilt from the media records on each load and emptied after a
        /// successful ClearAll.
        /// </summary>
        private MusicCategoryList artists = new MusicCategoryList();
        private MusicCategoryList albums = new MusicCategoryList();
        private MusicCategoryList genres = new MusicCategoryList();

        /// <summary>
        /// One array shared by all managers; SupportFileExtensions returns this same instance, so
        /// any change made through it is seen by every manager.
        /// </summary>
        internal static string[] supportFileExtensions = new string[]{"mp4", "3gp", "m4v", "mov", "m4p"};


        public VideoManager(IOSDevice device)
            : base(device)
        {
            this.folderList = new VideoFolderList(this);
        }

        /// <summary>
        /// Marks the manager Updating before starting, so PrepareSave does not report Loaded while
        /// a reload is running.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = this.GetLoadTask(callback, userState);
            this.syncState = SyncState.Updating;
            task.Start();
            return task;
        }

        private AsyncTask GetLoadTask(SyncCompletedHandler callback, object userState)
        {
            // Each load task is registered with the device's media sync scheduler, where it sits
            // next to the device's other media sync work.
            AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(this.LoadWorker), null, callback, userState);
            this.device.MediaSyncScheduler.Add(task);
            return task;
        }

        /// <summary>
        /// Synchronized, so two loads on the same manager never rebuild the folder list at the same
        /// time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool LoadWorker(AsyncTask task, object userState)
        {
            this.syncState = SyncState.Updating;
            // Progress is reported through IncStep calls after the database opens, after the
            // folders clear, after the query and after the records are filed.
            task.StepCount = 5;
            // syncSupports is per instance, so this flag follows this manager's device only.
            if (!this.device.BaseDevice.Info.SupportAirTraffic)
            {
                syncSupports &= ~MobileSyncSupports.SyncXmp;
            }
            else
            {
                syncSupports |= MobileSyncSupports.SyncXmp;
            }
            // Waits for any commit already in flight, so the database read includes the changes it
            // writes.
            task.WaitTaskDone(this.transaction.WaitCommitTaskDone(null, null));
            MediaDBLoadTask mediaLoadTask = new MediaDBLoadTask(this, null, null);
            // If the media database cannot be opened, the folders are left untouched and the
            // method returns false with state Error.
            if (!task.ExecuteTask(mediaLoadTask))
            {
                Loger.WriteLine(this.device.DeviceInfo.DisplayName + " VideoManage Load Error");
                this.syncState = SyncState.Error;
            }
            else
            {
                task.IncStep();
                Loger.WriteLine(this.device.DeviceInfo.DisplayName + " VideoManage Begin Load");
                
                // Before the folders are cleared, unsaved local videos are collected by Id so they
                // survive the reload. A video flagged both new and updated lands in both maps; a
                // second flagged video with the same Id makes Dictionary.Add throw.
                Dictionary<long, Video> addedVideos = new Dictionary<long, Video>();
                Dictionary<long, Video> updatedVideos = new Dictionary<long, Video>();
                
                foreach (VideoFolder folder in this.folderList)
                {
                    for (int i = folder.Items.Count - 1; i >= 0; i--)
                    {
                        Video video = (Video) folder.Items[i];

                        if ((video.Attributes & MediaAttributes.IsNewAdded) == MediaAttributes.IsNewAdded)
                        {
                            addedVideos.Add(video.Id, video);
                        }
                        if ((video.Attributes & MediaAttributes.IsUpdated) == MediaAttributes.IsUpdated)
                        {
                            updatedVideos.Add(video.Id, video);
                        }
                    }
                }

                // All folders are dropped here, including user folders; only the system category
                // folders are rebuilt below.
                this.folderList.ListClear();
                task.IncStep();
                this.albums.ListClear();
                this.artists.ListClear();
                this.genres.ListClear();
                
                // The read section and the device library lock are held together for the whole
                // database read, then released in reverse order in finally.
                this.BeginRead();
                this.device.BaseDevice.BeginLockRes(AMDeviceResKey.Library);
                try
                {
                    using (Medias.IMediaDB db = mediaLoadTask.MediaDB)
                    {
                        Dictionary<long, string> artistIdMAP = new Dictionary<long, string>();
                        Dictionary<long, string> albumIdMAP = new Dictionary<long, string>();
                        Dictionary<long, string> genreIdMAP = new Dictionary<long, string>();
                        // The query asks for six categories, but the filter below keeps only part
                        // of what it returns.
                        MediaCategoryType categoryMask = MediaCategoryType.Movie | MediaCategoryType.Podcast | MediaCategoryType.ITunesUCourse | MediaCategoryType.MusicVideo | MediaCategoryType.TVShow | MediaCategoryType.HomeVideo;
                        ICollection<PlayableMedia.MediaRecord> mediaInfos = db.GetMedias(categoryMask);
                        this.maxArtworkId = db.GetMaxArtworkId();
                        task.IncStep();
                        Dictionary<MediaCategoryType, VideoFolder> cateFolderDict = new Dictionary<MediaCategoryType, VideoFolder>();
                        VideoFolder firstFolder = this.AddCategoryFolders(cateFolderDict);
                        foreach (PlayableMedia.MediaRecord mediaInfo in mediaInfos)
                        {
                            // A record is kept if its MediaType is Video or its category is Movie
                            // or HomeVideo, and no local copy with its Id was carried over.
                            // Example: a Podcast record whose MediaType is not Video is dropped,
                            // and a record with a carried-over Id is skipped because the local
                            // copy wins.
                            if ((((mediaInfo.MediaType == MediaType.Video) || (mediaInfo.Category == MediaCategoryType.Movie)) || (mediaInfo.Category == MediaCategoryType.HomeVideo)) && (!(updatedVideos.ContainsKey(mediaInfo.Id) || addedVideos.ContainsKey(mediaInfo.Id))))
                            {
                                VideoFolder folder;
                                // A category with no system folder, or one whose folder was never
                                // built, falls back to the Movies folder.
                                if (!cateFolderDict.TryGetValue(mediaInfo.Category, out folder))
                                {
                                    folder = firstFolder;
                                }
                                // The video points back to the folder it is listed under.
                                Video video = new Video(folder, mediaInfo);
                                folder.Items.ListAdd(video);
                                // Loaded videos are accepted at once, so they do not show up as
                                // changes in the next save.
                                video.AcceptChanges();
                                // Each record also feeds the category lists, one entry per
                                // category Id.
                                this.CheckAddCategory(mediaInfo.ArtistId, mediaInfo.Artist, string.Empty, artistIdMAP, this.artists, AudioCategoryType.Artist);
                                this.CheckAddCategory(mediaInfo.AlbumId, mediaInfo.Album, mediaInfo.FeedURL, albumIdMAP, this.albums, AudioCategoryType.Album);
                                this.CheckAddCategory(mediaInfo.GenreId, mediaInfo.Genre, string.Empty, genreIdMAP, this.genres, AudioCategoryType.Genre);
                            }
                        }
                        task.IncStep();
                        // Carried-over videos are filed by their own Category, unless they have
                        // become Detached in the meantime.
                        foreach (Video video in addedVideos.Values)
                        {
                            if (video.ItemState != DataItemState.Detached)
                            {
                                VideoFolder folder;
                                if (!cateFolderDict.TryGetValue(video.Category, out folder))
                                {
                                    folder = firstFolder;
                                }
                                folder.Items.ListAdd(video);
                            }
                        }
                        foreach (Video video in updatedVideos.Values)
                        {
                            // A video that is both new and updated was already re-added in the
                            // loop above, so it is skipped here to avoid listing it twice.
                            if (video.ItemState != DataItemState.Detached && !addedVideos.ContainsKey(video.Id))
                            {
                                VideoFolder folder;
                                if (!cateFolderDict.TryGetValue(video.Category, out folder))
                                {
                                    folder = firstFolder;
                                }
                                folder.Items.ListAdd(video);
                            }
                        }
                        // Accepting the folder list keeps the rebuilt system folders from being
                        // saved as new folders; the version bump then changes SyncVersion.
                        this.folderList.AcceptChanges();
                        this.syncState = SyncState.Loaded;
                        ((DataItemListInternal) this.folderList).IncVersion();
                    }
                }
                catch (System.Exception)
                {
                    // Failures during the read set Error and still go through finally, which
                    // releases the lock and logs, before the exception propagates.
                    this.syncState = SyncState.Error;
                    throw;
                }
                finally
                {
                    this.device.BaseDevice.EndLockRes(AMDeviceResKey.Library);
                    this.EndRead();
                    if (Loger.Contain(LogLevel.DEBUG))
                    {
                        Loger.WriteLine(string.Format("{0} VideoManage Load Count({1})", this.device.DeviceInfo.DisplayName, this.VideoCount), LogLevel.DEBUG);
                    }
                    Loger.WriteLine(this.device.DeviceInfo.DisplayName + " VideoManage End Load");
                }
            }
            // True only when the read finished and reached Loaded.
            return (this.syncState == SyncState.Loaded);
        }

        /// <summary>
        /// Builds six system folders with ids 1 to 6, in this order: Movies, Podcasts, iTunes U
        /// Courses, Music Videos, TV Shows, Home Videos. Each title is localized with an English
        /// fallback, and each folder is keyed by its media category. The Movies folder is returned
        /// as the fallback for categories without a folder. The dictionary must start empty, since
        /// Add throws on a repeated key.
        /// </summary>
        private VideoFolder AddCategoryFolders(Dictionary<MediaCategoryType, VideoFolder> cateFolderDict)
        {
            int id = 0;
            id++;
            string folderTitle = ML.GetText("INF_Movies", "Movies");
            MediaCategoryType mediaCate = MediaCategoryType.Movie;
            // Every system folder uses folder category Normal, so VideoCount counts them all,
            // Podcasts included.
            VideoFolder folder = new VideoFolder(this, id, folderTitle, MediaFolderCategory.Normal, mediaCate, MediaAttributes.CanRename | MediaAttributes.CanAddItem | MediaAttributes.CanRemoveItem | MediaAttributes.System, MediaFolderKind.System);
            this.folderList.ListAdd(folder);
            cateFolderDict.Add(folder.MediaCategory, folder);
            VideoFolder firstFolder = folder;

            id++;
            folderTitle = ML.GetText("INF_Podcasts", "Podcasts");
            mediaCate = MediaCategoryType.Podcast;
            folder = new VideoFolder(this, id, folderTitle, MediaFolderCategory.Normal, mediaCate, MediaAttributes.CanRename | MediaAttributes.CanAddItem | MediaAttributes.CanRemoveItem | MediaAttributes.System, MediaFolderKind.System);
            this.folderList.ListAdd(folder);
            cateFolderDict.Add(folder.MediaCategory, folder);

            id++;
            folderTitle = ML.GetText("INF_iTunesUCourses", "iTunes U Courses");
            mediaCate = MediaCategoryType.ITunesUCourse;
            folder = new VideoFolder(this, id, folderTitle, MediaFolderCategory.Normal, mediaCate, MediaAttributes.CanRename | MediaAttributes.CanAddItem | MediaAttributes.CanRemoveItem | MediaAttributes.System, MediaFolderKind.System);
            this.folderList.ListAdd(folder);
            cateFolderDict.Add(folder.MediaCategory, folder);
            
            id++;
            folderTitle = ML.GetText("INF_MusicVideos", "Music Videos");
            mediaCate = MediaCategoryType.MusicVideo;
            folder = new VideoFolder(this, id, folderTitle, MediaFolderCategory.Normal, mediaCate, MediaAttributes.CanRename | MediaAttributes.CanAddItem | MediaAttributes.CanRemoveItem | MediaAttributes.System, MediaFolderKind.System);
            this.folderList.ListAdd(folder);
            cateFolderDict.Add(folder.MediaCategory, folder);

            id++;
            folderTitle = ML.GetText("INF_TVShows", "TV Shows");
            mediaCate = MediaCategoryType.TVShow;
            folder = new VideoFolder(this, id, folderTitle, MediaFolderCategory.Normal, mediaCate, MediaAttributes.CanRename | MediaAttributes.CanAddItem | MediaAttributes.CanRemoveItem | MediaAttributes.System, MediaFolderKind.System);
            this.folderList.ListAdd(folder);
            cateFolderDict.Add(folder.MediaCategory, folder);

            id++;
            folderTitle = ML.GetText("INF_HomeVideos", "Home Videos");
            mediaCate = MediaCategoryType.HomeVideo;
            folder = new VideoFolder(this, id, folderTitle, MediaFolderCategory.Normal, mediaCate, MediaAttributes.CanRename | MediaAttributes.CanAddItem | MediaAttributes.CanRemoveItem | MediaAttributes.System, MediaFolderKind.System);
            this.folderList.ListAdd(folder);
            cateFolderDict.Add(folder.MediaCategory, folder);

            return firstFolder;
        }

        /// <summary>
        /// Adds one category for each new Id and uses dict only as a set of seen Ids. A null or
        /// empty name is skipped. Example: records with ArtistId 7 named "A" and then "B" create a
        /// single artist, "A". Each new category is accepted, so it is not saved back as an
        /// addition.
        /// </summary>
        private void CheckAddCategory(long cateId, string name, string feedUrl, 
            Dictionary<long, string> dict, MusicCategoryList list, AudioCategoryType categoryType)
        {
            if (!string.IsNullOrEmpty(name))
            {
                if (!dict.ContainsKey(cateId))
                {
                    dict.Add(cateId, null);
                    AudioCategoryKind audioCateKind = AudioCategoryKind.Normal;
                    MusicCategory category = new MusicCategory(cateId, name, categoryType, audioCateKind, feedUrl);
                    list.Add(category);
                    category.AcceptChanges();
                }
            }
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        /// <summary>
        /// Snapshots the current changes into a task, puts it in a fresh transaction and commits at
        /// once; the returned task completes through allCompleted.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            AsyncTask a = this.GetSaveTask(allCompleted, itemCompleted, userState);
            this.BeginTransaction();
            this.transaction.AddTask(a);
            this.Commit(null, null);
            return a;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            // Only changed folders are visited; because a change in a folder's videos marks the
            // folder Modified, changed videos are reached through their folders.
            MultiAsyncTask multiTask = new MultiAsyncTask(allCompleted, userState);
            foreach (VideoFolder folder in this.folderList.GetChanges())
            {
                multiTask.Tasks.Add(folder.GetSaveTask(itemCompleted, userState));
            }

            return multiTask;
        }

        /// <summary>
        /// Combines a fresh load task with the clearing step under one completion callback, so
        /// deletion works on what the device currently holds.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            MultiAsyncTask clearTask = new MultiAsyncTask(completed, userState);
            clearTask.Add(this.GetLoadTask(null, null));
            clearTask.Add(new AsyncTask(new AsyncTaskWorkCallback(this.LoadForClear), null));
            clearTask.Start();
            return clearTask;
        }

        /// <summary>
        /// Deletes every folder that is not System, not Smart and has a nonzero Id, so the six
        /// system folders with ids 1 to 6 and new user folders with id 0 stay. It deletes every
        /// video in all folders and all albums and artists; genres are only emptied in OnClearAll.
        /// It then commits the deletions and waits for that commit.
        /// </summary>
        private bool LoadForClear(AsyncTask task, object userState)
        {
            foreach (VideoFolder folder in this.folderList)
            {
                if ((folder.Kind != MediaFolderKind.System) && (folder.Kind != MediaFolderKind.Smart) && (folder.Id != 0))
                {
                    folder.Delete();
                }
                // Deleting a folder already cascades to its videos through VideoFolderList, and
                // this loop also covers the folders that are kept.
                foreach (Video video in folder.Items)
                {
                    video.Delete();
                }
            }
            foreach (MusicCategory category in this.albums)
            {
                category.Delete();
            }
            foreach (MusicCategory category in this.artists)
            {
                category.Delete();
            }

            // OnClearAll is the completion callback, so local state is reset only after the commit
            // finishes.
            AsyncTask saveTask = this.GetSaveTask(new SyncCompletedHandler(this.OnClearAll), null, null);
            this.BeginTransaction();
            this.transaction.AddTask(saveTask);
            return task.WaitTaskDone(this.Commit(null, null));
        }

        /// <summary>
        /// On success the deletions are accepted and the category lists emptied, and the state
        /// returns to Loaded; on failure it is Error. The version is bumped either way so observers
        /// re-read.
        /// </summary>
        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                foreach (VideoFolder folder in this.folderList)
                {
                    folder.Items.AcceptChanges();
                }
                this.folderList.AcceptChanges();
                this.artists.ListClear();
                this.albums.ListClear();
                this.genres.ListClear();
                this.syncState = SyncState.Loaded;
            }
            else
            {
                this.syncState = SyncState.Error;
            }
            ((DataItemListInternal) this.folderList).IncVersion();
        }

        /// <summary>
        /// Reorganize needs no work and completes at once; Save reloads only when not already
        /// Loaded; ClearAll runs the full clear.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Reorganize:
                    return new DummyAsyncTask(true, completed, userState);

                case PurposeOfPrepareSave.Save:
                    if (this.syncState == SyncState.Loaded)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return this.Load(completed, userState);

                case PurposeOfPrepareSave.ClearAll:
                    return this.ClearAll(completed, userState);
            }
            // Any other purpose value is rejected.
            throw new System.ArgumentOutOfRangeException("Purpose");
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }


        // IMobileSyncManager --------------------------
        public override PlayableMedia FindMedia(long mediaId)
        {
            // Searches the folders in list order and returns the first video whose Id matches, or
            // null.
            foreach (IVideoFolder folder in folderList)
            {
                PlayableMedia media = ((VideoFolder)folder).Items.Find(mediaId);
                if (media != null)
                {
                    return media;
                }
            }

            return null;
        }
        
        // MediaManagerBase --------------------------
        public override PlaylistManager PlaylistManager
        {
            get { return null; }
        }

        // IVideoManager --------------------------
        public IVideoFolderList Folders
        {
            get { return this.folderList; }
        }

        /// <summary>
        /// Folders with category Podcasts are left out. Only folders built from playlist records
        /// get that category, so the system Podcasts folder, whose category is Normal, is counted.
        /// </summary>
        public int VideoCount
        {
            get{
                int result = 0;
                foreach (VideoFolder folder in folderList)
                {
                    if (folder.Category != MediaFolderCategory.Podcasts)
                    {
                        result += folder.Items.Count;
                    }
                }

                return result;
            }
        }

        // SyncVersion
        public int SyncVersion
        {
            // Changes after each completed load and after every ClearAll, successful or not.
            get{ return ((DataItemListInternal)folderList).SyncVersion;}
        }

        // SyncSupports --------------------------
        private MobileSyncSupports syncSupports = MobileSyncSupports.SyncMedia | MobileSyncSupports.SyncXmp;
        /// <summary>
        /// Starts with media and XMP sync; each load sets or clears the XMP flag from the device
        /// info.
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            get { return syncSupports; }
        }

        // SupportFileExtensions --------------------------
        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
        }

        /// <summary>
        /// Built anew on every read from the device's screen size, for video on iOS.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get
            {
                return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Video, MobilePlatformID.IOS);
            }
        }

        public MusicCategoryList Artists
        {
            get { return artists; }
        }
        IAudioCategoryList IMediaCategoryManager.Artists
        {
            get { return this.artists; }
        }

        public MusicCategoryList Albums
        {
            get { return albums; }
        }
        IAudioCategoryList IMediaCategoryManager.Albums
        {
            get { return this.albums; }
        }

        public MusicCategoryList Genres
        {
            get { return genres; }
        }
        IAudioCategoryList IMediaCategoryManager.Genres
        {
            get { return this.genres; }
        }

        /// <summary>
        /// A fixed value of 10 for every device.
        /// </summary>
        public override int BatchCount
        {
            get { return 10; }
        }
    }
}

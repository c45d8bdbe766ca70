/*
 * Collects per-category item counts and storage sizes from an iOS device and exposes them as
 * StatItem objects through IDataStatistics. Load or GetLoadTask wraps LoadWorker in an AsyncTask.
 * LoadWorker opens an AirTrafficService, subscribes OnAssetMetrics, sends an asset-metrics request
 * and waits for it. The handler deserializes the reply in ParseDataDic, fills the StatItems, then
 * sets syncState and increments syncVersion. The worker sets syncState to Syncing while it runs
 * and forces Fail afterwards if no reply settled it.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Protocols.ATCCommands;

namespace ZALRELIN.Device.IOS
{
    class DataStatistics : IDataStatistics, IMobileReadSync
    {
        /// <summary>
        /// Only its BaseDevice is used, to open the air traffic service connection.
        /// </summary>
        IOSDevice device;

        /// <summary>
        /// The constructor creates every StatItem once, and later loads update them in place, so
        /// references already returned by the properties stay current after a reload.
        /// </summary>
        StatItem contacts;
        StatItem sms;
        StatItem mms;
        StatItem msg;
        StatItem appInfo;
        StatItem photos;
        StatItem musics;
        StatItem movies;
        StatItem calllog;
        StatItem events;
        StatItem medias;
        StatItem playlists;
        StatItem books;
        StatItem cameras;
        StatItem reminders;
        StatItem notes;
        StatItem bookmarks;
        StatItem recordings;
        StatItem ringtones;
        StatItem voicemails;
        StatItem userDatas;
        StatItem pictures;

        /// <summary>
        /// Written by both the worker and the response handler; together they let callers tell
        /// whether a result arrived and whether it is new.
        /// </summary>
        SyncState syncState;
        int syncVersion;

        public DataStatistics(IOSDevice device)
        {
            this.device = device;
            contacts = new StatItem();
            sms = new StatItem();
            mms = new StatItem();
            msg = new StatItem();
            photos = new StatItem();
            movies = new StatItem();
            musics = new StatItem();
            appInfo = new StatItem();
            events = new StatItem();
            calllog = new StatItem();
            medias = new StatItem();
            playlists = new StatItem();
            books = new StatItem();
            cameras = new StatItem();
            reminders = new StatItem();
            notes = new StatItem();
            bookmarks = new StatItem();
            recordings = new StatItem();
            ringtones = new StatItem();
            voicemails = new StatItem();
            userDatas = new StatItem();
            pictures = new StatItem();        
        }

        public void MarkDirted()
        {
        }

        public ZALRELIN.Device.IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Starts the task at once; GetLoadTask returns the same kind of task without starting
            // it, so the caller can start it later.
            AsyncTask task = GetLoadTask(completed, userState);
            task.Start();
            return task;
        }

        public AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            // LoadWorker is the task body, and completed is handed userState along with the
            // worker's result.
            return new AsyncTask(LoadWorker, null, completed, userState);
        }

        void OnAssetMetrics(string command, NSDictionary plist)
        {
            if (ParseDataDic(plist) == true)
            {
                this.syncState = SyncState.Succeed;
            }
            else
            {
                this.syncState = SyncState.Fail;
            }
            // Incremented on every reply, whether parsing passed or failed, so a changed version
            // tells readers a new response came in.
            this.syncVersion++;
        }

        bool LoadWorker(AsyncTask task, object userState)
        {
            bool retVal = false;
            // Marks a load in progress; the check after the try block uses this value to detect
            // that no reply ever arrived.
            this.syncState = SyncState.Syncing;
            try{
                using (var ats = new AirTrafficService(device.BaseDevice))
                {
                    if (ats.Start())
                    {
                        // The handler is attached before the request is sent, so the reply event
                        // has a subscriber when it fires.
                        ats.AssetMetrics += new AirTrafficService.CommandResponseHandler(OnAssetMetrics);
                        using (var completed = ats.SendAssetMetricsRequest(null, null))
                        {
                            // The wait limit is 60 * 1000 = 60000 ms (60 s). retVal is the wait's
                            // result, not whether the reply parsed; parse success is recorded
                            // separately in syncState.
                            retVal = task.WaitTaskDone(completed, 60 * 1000);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures while starting, sending or waiting are logged and turned into a false
                // result instead of escaping the task.
                Loger.WriteLine(string.Format("DataStatistics Load Exception:{0}", e.Message), LogLevel.Error);
                retVal = false;
            }
            // If the service did not start, the wait ended without a reply, or an exception was
            // thrown, the state would stay Syncing, so it is set to Fail. A Succeed or Fail set by
            // the handler is kept.
            if (this.syncState == SyncState.Syncing)
            {
                this.syncState = SyncState.Fail;
            }
            return retVal;
        }

        /// <summary>
        /// Returns true only when the plist deserializes into a command whose Params is present; a
        /// null dictionary returns false at once.
        /// </summary>
        bool ParseDataDic(NSDictionary command)
        {
            if (command == null)
            {
                return false;
            }

            PListSerializer pls = new PListSerializer();
            var converted = (AirCommand<AssetMetrics>)pls.Deserialize(command, 
                typeof(AirCommand<AssetMetrics>));
            if (converted != null)
            {
                AssetMetrics assetMetrics = converted.Params;
                if (assetMetrics != null)
                {
                    // userDatas is the only item built with usePurgeableSize true, so it reports
                    // the purgeable size whenever that size is positive.
                    userDatas.From(assetMetrics.UserData, true);
                    
                    musics.From(assetMetrics.Media.Music, false);
                    movies.From(assetMetrics.Media.Movie, false);
                    appInfo.From(assetMetrics.Application, false);
                    books.From(assetMetrics.Book, false);

                    cameras.From(assetMetrics.Photo.CameraRoll, false);
                    pictures.From(assetMetrics.Photo.Photo, false);
                    // Combines camera roll and photo library. For example, counts of 120 and 30
                    // give photos a count of 150, while cameras and pictures keep 120 and 30
                    // separately.
                    photos.From(assetMetrics.Photo.CameraRoll, assetMetrics.Photo.Photo, false);

                    recordings.From(assetMetrics.VoiceMemo, false);
                    ringtones.From(assetMetrics.Ringtone, false);

                    MediaMetrics mediaMetrics = assetMetrics.Media;
                    // Sums the ten media categories into a single total; categories that come back
                    // null are skipped.
                    medias.From(new Metrics[] {
                        mediaMetrics.Audiobook, mediaMetrics.iTunesU, mediaMetrics.iTunesUVideo,
                        mediaMetrics.Movie, mediaMetrics.Music,
                        mediaMetrics.MusicVideo, mediaMetrics.Podcast, mediaMetrics.VideoPodcast,
                        mediaMetrics.TVEpisode, mediaMetrics.HomeVideo }, false);
                }
                // OnAssetMetrics overwrites this with Succeed or Fail, based on the value returned
                // below.
                this.syncState = SyncState.Succeed;
            }
            return converted != null && converted.Params != null;

        }

        #region IDataStatistics Members

        public IStatItem Contacts
        {
            get { return contacts; }
        }

        public IStatItem Sms
        {
            get { return sms; }
        }

        public IStatItem MMS
        {
            get { return mms; }
        }

        public IStatItem Msg
        {
            get { return msg; }
        }

        public IStatItem AppInfo
        {
            get { return appInfo; }
        }

        public IStatItem Photos
        {
            get { return photos; }
        }

        public IStatItem Musics
        {
            get { return musics; }
        }

        public IStatItem Movies
        {
            get { return movies; }
        }

        public IStatItem Calllog
        {
            get { return calllog; }
        }

        public IStatItem Events
        {
            get { return events; }
        }

        public IStatItem Medias
        {
            get { return medias; }
        }

        public IStatItem Playlists
        {
            get { return playlists; }
        }

        public IStatItem Books
        {
            get { return books; }
        }

        public IStatItem Cameras
        {
            get { return cameras; }
        }

        public IStatItem Reminders
        {
            get { return reminders; }
        }

        public IStatItem Notes
        {
            get { return notes; }
        }

        public IStatItem Bookmarks
        {
            get { return bookmarks; }
        }

        public IStatItem Recordings
        {
            get { return recordings; }
        }

        public IStatItem Ringtones
        {
            get { return ringtones; }
        }

        public IStatItem Voicemails
        {
            get { return voicemails; }
        }

        public IStatItem UserData
        {
            get { return userDatas; }
        }

        public IStatItem Pictures
        {
            get { return pictures; }
        }

        #endregion

        #region IMobileReadSync Members

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        #endregion
    }

    /// <summary>
    /// Holds one category's item count and byte size; the From overloads fill it from device
    /// metrics.
    /// </summary>
    class StatItem : IStatItem
    {
        int count = 0;
        long size = 0;
        /// <summary>
        /// Changed only through the IsDirtied property; none of the From overloads touch it.
        /// </summary>
        bool isDirtied;

        public StatItem()
        {
        }

        public StatItem(int count, long size)
        {
            this.count = count;
            this.size = size;
        }

        /// <summary>
        /// When usePurgeableSize is true and the purgeable size is positive, that size is used;
        /// otherwise the physical size is. For example, purgeable 500 and physical 800 give 500,
        /// and purgeable 0 gives 800. Null metrics leave the previous count and size unchanged,
        /// whereas the other overloads reset them to zero first.
        /// </summary>
        public void From(Metrics metrics, bool usePurgeableSize)
        {
            if (metrics != null)
            {
                this.count = metrics._Count;
                this.size = ((metrics._PurgeableSize > 0) & usePurgeableSize) ? metrics._PurgeableSize : metrics._PhysicalSize;
            }
        }

        /// <summary>
        /// Starts from zero and adds each non-null source, so two null sources give count 0 and
        /// size 0.
        /// </summary>
        public void From(Metrics metrics1, Metrics metrics2, bool usePurgeableSize)
        {
            this.count = 0;
            this.size = 0;

            if (metrics1 != null)
            {
                this.count += metrics1._Count;
                this.size += ((metrics1._PhysicalSize > 0) & usePurgeableSize) ? metrics1._PurgeableSize : metrics1._PhysicalSize;
            }
            if (metrics2 != null)
            {
                this.count += metrics2._Count;
                this.size += ((metrics2._PhysicalSize > 0) & usePurgeableSize) ? metrics2._PurgeableSize : metrics2._PhysicalSize;
            }
        }

        /// <summary>
        /// Resets to zero and then sums the non-null entries. The array itself must not be null,
        /// because foreach would throw a NullReferenceException.
        /// </summary>
        public void From(Metrics[] metrics, bool usePurgeableSize)
        {
            this.count = 0;
            this.size = 0;

            foreach (Metrics m in metrics)
            {
                if (m != null)
                {
                    this.count += m._Count;
                    this.size += ((m._PhysicalSize > 0) & usePurgeableSize) ? m._PurgeableSize : m._PhysicalSize;
                }
            }
        }

        #region IStatItem Members

        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                count = value;
            }
        }

        public long Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        public bool IsDirtied
        {
            get
            {
                return isDirtied;
            }
            set
            {
                isDirtied = value;
            }
        }

        #endregion
    }
}

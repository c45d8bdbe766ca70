/*
 * Holds per-category item counts and byte sizes reported by a device, filled in from one plist
 * response. IOSSyncSummary creates a SyncContext whose response handler is PullSyncLogsCommand.
 * When that handler runs, PullSyncLogs deserializes the dictionary into AssetMetrics and copies
 * the metric pairs into the SyncDataInfo fields, and then the sync state and version are updated.
 * SyncDataInfo is the shared holder: it exposes Count, Size and an AllChanged flag, and its
 * CopyFrom overloads either replace values or sum several Metrics. Callers read the results
 * through the category properties and SyncState, and SyncVersion shows that another response has
 * been applied.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols.ATCCommands;

namespace A
{
    /// <summary>
    /// Specifies the data from the iPod panel
    /// </summary>
    internal class IOSSyncSummary : ICompositeSyncBehavior, IAdjustableDataItemList
    {
        private IOSDeviceOwner m_Owner;

        /// <summary>
        /// There is one holder per reported category. PullSyncLogs writes only Music, Movies, Apps,
        /// Books, CameraRoll, Photos and Videos. The others keep count 0 and size 0 unless they are
        /// changed through their setters.
        /// </summary>
        private SyncDataInfo m_Apps;
        private SyncDataInfo m_Books;
        private SyncDataInfo m_Ringtones;

        private SyncDataInfo m_AudioBooks;
        private SyncDataInfo m_iTunesU;
        private SyncDataInfo m_Movies;
        private SyncDataInfo m_MusicVideos;
        private SyncDataInfo m_Music;
        private SyncDataInfo m_Podcasts;
        private SyncDataInfo m_TVEpisodes;
        private SyncDataInfo m_HomeVideos;

        private SyncDataInfo m_Photos;
        private SyncDataInfo m_Videos;

        private SyncDataInfo m_AgentSyncLog;
        private SyncDataInfo m_Calendars;
        private SyncDataInfo m_Contacts;
        private SyncDataInfo m_LocationReminders;
        private SyncDataInfo m_Notes;

        private SyncDataInfo m_CameraRoll;
        private SyncDataInfo m_CloudPhotos;
        private SyncDataInfo m_PhotoStreams;

        private SyncDataInfo m_Business;

        private SyncDataInfo m_DeviceApps;
        private SyncDataInfo m_InstalledMobileApps;

        /// <summary>
        /// Set to Trusted after a response that PullSyncLogs accepts and to Untrusted when it
        /// rejects one. Before any response it holds the enum's default value.
        /// </summary>
        private ListSyncState m_SyncState;
        /// <summary>
        /// Incremented once per handled response, whatever the outcome, so observers can tell that
        /// a new summary arrived even when the counts are unchanged.
        /// </summary>
        private int m_SyncVersion;

        #region Constructors
        /// <summary>
        /// Every SyncDataInfo field is created here. As a result, each category property returns a
        /// non-null holder with zero count and size before any response arrives.
        /// </summary>
        public IOSSyncSummary(IOSDeviceOwner owner)
        {
            m_Owner = owner;
            m_Apps = new SyncDataInfo();
            m_Books = new SyncDataInfo();
            m_Music = new SyncDataInfo();
            m_Photos = new SyncDataInfo();
            m_Videos = new SyncDataInfo();
            m_AgentSyncLog = new SyncDataInfo();
            m_Calendars = new SyncDataInfo();
            m_Contacts = new SyncDataInfo();
            m_Business = new SyncDataInfo();
            m_Notes = new SyncDataInfo();
            m_DeviceApps = new SyncDataInfo();
            m_InstalledMobileApps = new SyncDataInfo();
            m_LocationReminders = new SyncDataInfo();
            m_Movies = new SyncDataInfo();
            m_Ringtones = new SyncDataInfo();
            m_HomeVideos = new SyncDataInfo();
            m_iTunesU = new SyncDataInfo();
            m_TVEpisodes = new SyncDataInfo();
            m_Podcasts = new SyncDataInfo();
            m_CameraRoll = new SyncDataInfo();
            m_CloudPhotos = new SyncDataInfo();
            m_PhotoStreams = new SyncDataInfo();
            m_AudioBooks = new SyncDataInfo();
            m_MusicVideos = new SyncDataInfo();
        }
        #endregion

        #region Implementation of IRemoteRootItem
        /// <summary>
        /// Builds the context and starts it at once, then returns it as the ISyncResult. The
        /// summary fields change only when the context calls PullSyncLogsCommand.
        /// </summary>
        public ISyncResult Synchronize(SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            SyncContext sc = this.CreateSyncContext(syncCompletedHandler, syncArg);
            bool aggregated = sc.Start();
            return sc;
        }

        /// <summary>
        /// PullSyncLogsCommand is passed as the response handler, which ties the device reply to
        /// this instance's fields. The second constructor argument is null.
        /// </summary>
        public SyncContext CreateSyncContext(SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            return new SyncContext(new SyncResponseHandler(PullSyncLogsCommand), null, syncCompletedHandler, syncArg);
        }

        /// <summary>
        /// The key is ignored; only the dictionary decides the outcome. The state set here replaces
        /// the Trusted value that PullSyncLogs may already have written, and the version is
        /// incremented after the state is written.
        /// </summary>
        private void PullSyncLogsCommand(string key, PlistDictionary value)
        {
            if (PullSyncLogs(value))
            {
                m_SyncState = ListSyncState.Trusted;
            }
            else
            {
                m_SyncState = ListSyncState.Untrusted;
            }

            m_SyncVersion++;
        }

        /// <summary>
        /// Returns false only for a null dictionary. Any non-null dictionary returns true, even
        /// when it does not deserialize into AirCommand&lt;AssetMetrics&gt; and no field changes.
        /// </summary>
        private bool PullSyncLogs(PlistDictionary dictionary)
        {
            if (dictionary == null)
            {
                return false;
            }

            PlistParser parser = new PlistParser();

            // When Deserialize returns another type, the 'as' cast yields null instead of
            // throwing, and the copy block is skipped.
            AirCommand<AssetMetrics> command = parser.Deserialize(dictionary, typeof(AirCommand<AssetMetrics>)) as AirCommand<AssetMetrics>;

            if (command != null)
            {
                AssetMetrics data = command.Params;
                // A command without Params still counts as accepted and sets Trusted, and the
                // earlier counts stay in place.
                if (data != null)
                {
                    m_Music.CopyFrom(data.Media.Music);
                    m_Movies.CopyFrom(data.Media.Movie);
                    m_Apps.CopyFrom(data.Application);
                    m_Books.CopyFrom(data.Book);
                    m_CameraRoll.CopyFrom(data.Photo.CameraRoll);
                    // Photos sums both photo metrics. For example, CameraRoll with 10 items of 100
                    // bytes and Photo with 5 items of 50 bytes give Photos 15 items and 150 bytes,
                    // while m_CameraRoll above holds 10 and 100.
                    m_Photos.CopyFrom(data.Photo.CameraRoll, data.Photo.Photo);
                    // Videos is the sum of all these media metrics, each counted once in this
                    // total.
                    m_Videos.CopyFrom(data.Media.Audiobook, data.Media.iTunesU, data.Media.iTunesUVideo, data.Media.Movie, data.Media.Music, data.Media.MusicVideo, data.Media.Podcast, data.Media.TVEpisode, data.Media.HomeVideo);
                }

                m_SyncState = ListSyncState.Trusted;
            }


            return true;
        }
        #endregion

        #region Implementation of ICompositeSyncBehavior

        /// <summary>
        /// Each category property returns the live SyncDataInfo instance. A reference taken before
        /// a response therefore shows the new values once PullSyncLogs copies into it.
        /// </summary>
        public ISyncDataItemChangeInfo Apps
        {
            get { return m_Apps; }
        }

        public ISyncDataItemChangeInfo Books
        {
            get { return m_Books; }
        }

        public ISyncDataItemChangeInfo Music
        {
            get { return m_Music; }
        }

        public ISyncDataItemChangeInfo Photos
        {
            get { return m_Photos; }
        }

        public ISyncDataItemChangeInfo Videos
        {
            get { return m_Videos; }
        }

        public ISyncDataItemChangeInfo AgentSyncLog
        {
            get { return m_AgentSyncLog; }
        }

        public ISyncDataItemChangeInfo Calendars
        {
            get { return m_Calendars; }
        }

        public ISyncDataItemChangeInfo Contacts
        {
            get { return m_Contacts; }
        }

        public ISyncDataItemChangeInfo Business
        {
            get { return m_Business; }
        }

        public ISyncDataItemChangeInfo Notes
        {
            get { return m_Notes; }
        }

        public ISyncDataItemChangeInfo DeviceApps
        {
            get { return m_DeviceApps; }
        }

        public ISyncDataItemChangeInfo InstalledMobileApps
        {
            get { return m_InstalledMobileApps; }
        }

        public ISyncDataItemChangeInfo LocationReminders
        {
            get { return m_LocationReminders; }
        }

        public ISyncDataItemChangeInfo Movies
        {
            get { return m_Movies; }
        }

        public ISyncDataItemChangeInfo Ringtones
        {
            get { return m_Ringtones; }
        }

        public ISyncDataItemChangeInfo HomeVideos
        {
            get { return m_HomeVideos; }
        }

        public ISyncDataItemChangeInfo iTunesU
        {
            get { return m_iTunesU; }
        }

        public ISyncDataItemChangeInfo TVEpisodes
        {
            get { return m_TVEpisodes; }
        }

        public ISyncDataItemChangeInfo Podcasts
        {
            get { return m_Podcasts; }
        }

        public ISyncDataItemChangeInfo CameraRoll
        {
            get { return m_CameraRoll; }
        }

        public ISyncDataItemChangeInfo CloudPhotos
        {
            get { return m_CloudPhotos; }
        }

        public ISyncDataItemChangeInfo PhotoStreams
        {
            get { return m_PhotoStreams; }
        }

        public ISyncDataItemChangeInfo AudioBooks
        {
            get { return m_AudioBooks; }
        }

        public ISyncDataItemChangeInfo MusicVideos
        {
            get { return m_MusicVideos; }
        }

        #endregion

        #region Implementation of IAdjustableDataItemList
        public ListSyncState SyncState { get { return m_SyncState; } }
        public int SyncVersion { get { return m_SyncVersion; } }
        /// <summary>
        /// Always InfoOnly for this summary, independent of SyncState.
        /// </summary>
        public SyncTrustLevel ContainerSyncStatus { get { return SyncTrustLevel.InfoOnly; } }

        #endregion
    }

    /// <summary>
    /// Synchronization data.
    /// </summary>
    internal class SyncDataInfo : ISyncDataItemChangeInfo
    {
        private int m_Count;
        private long m_Size;
        private bool m_AllChanged;

        #region Constructors
        /// <summary>
        /// Leaves count and size at zero and AllChanged at false.
        /// </summary>
        public SyncDataInfo()
        {
        }

        public SyncDataInfo(int count, long size)
        {
            m_Count = count;
            m_Size = size;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Replaces count and size only when source is non-null. A null source keeps the previous
        /// values, unlike the other overloads, which reset to zero first.
        /// </summary>
        public void CopyFrom(Metrics source)
        {
            if (source != null)
            {
                m_Count = source._Count;
                m_Size = source._PhysicalSize;
            }
        }
        /// <summary>
        /// Resets to zero, then adds each non-null source. Two null sources give count 0 and size
        /// 0.
        /// </summary>
        public void CopyFrom(Metrics source, Metrics source2)
        {
            m_Count = 0;
            m_Size = 0;
            if (source != null)
            {
                m_Count += source._Count;
                m_Size += source._PhysicalSize;
            }
            if (source2 != null)
            {
                m_Count += source2._Count;
                m_Size += source2._PhysicalSize;
            }
        }
        /// <summary>
        /// Sums any number of sources and skips null entries. An empty argument list gives count 0
        /// and size 0.
        /// </summary>
        public void CopyFrom(params Metrics[] values)
        {
            m_Count = 0;
            m_Size = 0;
            foreach (Metrics metrics in values)
            {
                if (metrics != null)
                {
                    m_Count += metrics._Count;
                    m_Size += metrics._PhysicalSize;
                }
            }
        }
        #endregion

        #region ISyncDataItemChangeInfo Members

        public int Count
        {
            get { return m_Count; }
            set { m_Count = value; }
        }

        public long Size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        /// <summary>
        /// No CopyFrom overload touches this flag; only the setter changes it.
        /// </summary>
        public bool AllChanged
        {
            get { return m_AllChanged; }
            set { m_AllChanged = value; }
        }

        #endregion
    }
}

/*
 * Wraps a media entry around the MediaRecord held in QT and turns its state into sync tasks; IVV
 * keeps a list of these entries, and RVV drives finishing, moving and restarting on a connection.
 * Entries built from a file name are filled by MediaRecord.From and flagged New. CreateSyncTask
 * then picks an add, delete or modify task from WY and the flags, and Sync, ReplaceContent and
 * SetArtwork hand their tasks to handle.AU. Completion handlers placed ahead of the caller's clear
 * the Deleting, Replacing and New flags and the pending artwork source. Nearly every property
 * reads or writes one record field, and the record's text tags live in a PropertyDictionary keyed
 * by DSV.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace A
{
    /// <summary>
    /// Each instance pairs one record with the LSV handle it was created with; the handle is used
    /// both for task hand-off and for file access, and flags keep states that outlast a single
    /// call.
    /// </summary>
    class NVV : XKQ<NVV.MediaRecord>, FPV, DNP, CPV, UXP, CXP, FXP, IKQ, WRN, WNP, RJP
    {
        private LSV handle;
        /// <summary>
        /// Starts at Default for entries wrapped around an existing record and becomes New for
        /// entries built from a file name. New, Deleting and Replacing are set and cleared bit by
        /// bit, so several can be on at once.
        /// </summary>
        private BNP flags = BNP.Default;

        /// <summary>
        /// Falls back to a broader category when the device's supported set (handle.JU.AW.JU) lacks
        /// the requested one: the five video kinds become Video and Audiobook becomes Music, while
        /// any other category is kept as given. For example, asking for TVShow when the set holds
        /// only Music and Video stores Video.
        /// </summary>
        public NVV(LSV handle, string fileName, ZALRELIN.Device.MediaCategoryType category)
        {
            this.handle = handle;
            ZALRELIN.Device.MediaCategoryType supported = handle.JU.AW.JU;
            // The mask test needs every bit of category to be present in supported, not just one
            // of them.
            if ((supported & category) != category)
            {
                switch (category)
                {
                    case ZALRELIN.Device.MediaCategoryType.Movie:
                    case ZALRELIN.Device.MediaCategoryType.TVShow:
                    case ZALRELIN.Device.MediaCategoryType.MusicVideo:
                    case ZALRELIN.Device.MediaCategoryType.VideoPodcast:
                    case ZALRELIN.Device.MediaCategoryType.HomeVideo:
                        category = ZALRELIN.Device.MediaCategoryType.Video;
                        break;
                    case ZALRELIN.Device.MediaCategoryType.Audiobook:
                        category = ZALRELIN.Device.MediaCategoryType.Music;
                        break;
                }
            }
            // When From throws ArgumentException, the constructor exits before flags is set, so no
            // entry results.
            QT.From(fileName, category);
            // New makes a later delete finish at once without a device task, and it keeps modify
            // requests from producing tasks until OnReplaceCompleted clears it.
            flags = BNP.New;
        }

        /// <summary>
        /// Wraps a record that already exists, so flags stays Default and delete and modify
        /// requests do produce device tasks.
        /// </summary>
        public NVV(LSV handle, MediaRecord record)
            : base(record)
        {
            this.handle = handle;
        }

        /// <summary>
        /// Replaces the whole record but leaves flags as they are, so a New or Deleting entry keeps
        /// that state with the new record.
        /// </summary>
        public void SetRecord(MediaRecord record)
        {
            QT = record;
        }

        /// <summary>
        /// CreateSyncTask may return null, for example when there is nothing to do, for a repeated
        /// delete, or for a New entry deleted at once. That null is still passed to handle.AU and
        /// returned to the caller.
        /// </summary>
        public XJN Sync(ZALRELIN.Device.SyncItemCompletedHandler completed, object state)
        {
            YMN task = CreateSyncTask(completed, state);
            handle.AU(task);
            return task;
        }

        /// <summary>
        /// Chooses the task from WY: Added gives an Add task, Deleted a Delete task, Modified an
        /// SSV update task, and any other value gives null.
        /// </summary>
        internal YMN CreateSyncTask(ZALRELIN.Device.SyncItemCompletedHandler completed, object state)
        {
            KKQ task = null;
            switch (WY)
            {
                case RKQ.Added:
                    task = CreateTask(completed, state, SRN.Add, null);
                    break;
                case RKQ.Deleted:
                    // An entry still flagged New gets no device delete task; the else branch
                    // finishes the delete immediately instead.
                    if ((flags & BNP.New) != BNP.New)
                    {
                        // Deleting stops a second delete request from creating another task until
                        // OnDeleteCompleted clears the flag; that second request returns null.
                        if ((flags & BNP.Deleting) != BNP.Deleting)
                        {
                            flags |= BNP.Deleting;
                            // PF may be null; the delete task is still created, just without the
                            // monitor being told the Id.
                            QMV monitor = handle.PF;
                            if (monitor != null)
                            {
                                monitor.JU(Id);
                            }
                            task = CreateTask(completed, state, SRN.Delete, new ZALRELIN.Device.SyncCompletedHandler(OnDeleteCompleted));
                        }
                    }
                    else
                    {
                        // The caller's handler runs synchronously here, with Success, zero and an
                        // empty message, and no task is returned. Callers must not expect a task
                        // object in this case.
                        DH();
                        if (completed != null)
                        {
                            completed(this, new ZALRELIN.Device.SyncItemCompletedEventArgs(state, this, PRN.Success, 0, string.Empty, SRN.Delete));
                        }
                    }
                    break;
                case RKQ.Modified:
                    // A modify request on a New entry yields null until OnReplaceCompleted clears
                    // New.
                    if ((flags & BNP.New) != BNP.New)
                    {
                        task = new SSV(SyncId, this, completed, state);
                    }
                    break;
            }
            return task;
        }

        /// <summary>
        /// Builds the task shared by add and delete, with CanExecute as its gate and finished as an
        /// extra completion callback; finished is null for Add.
        /// </summary>
        private KKQ CreateTask(ZALRELIN.Device.SyncItemCompletedHandler completed, object state, SRN kind, ZALRELIN.Device.SyncCompletedHandler finished)
        {
            RMV task = new RMV(SyncId, this, new OMN(CanExecute), finished, state, completed, kind);
            task.YV = DAV.I(15689);
            return task;
        }

        /// <summary>
        /// Clears only Deleting and ignores the result, so a delete that failed can be requested
        /// again.
        /// </summary>
        private void OnDeleteCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            flags &= ~BNP.Deleting;
        }

        /// <summary>
        /// The gate never blocks, so every task built by CreateTask may run.
        /// </summary>
        private bool CanExecute(YMN task, object state)
        {
            return true;
        }

        /// <summary>
        /// Sets Replacing and copies the new size before the task runs, so FileSize already shows
        /// the source's JL while the transfer is pending. The cast throws InvalidCastException when
        /// source is not an EUX.
        /// </summary>
        public XJN ReplaceContent(KDN source, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            flags |= BNP.Replacing;
            FileSize = ((EUX)source).JL;
            // Combining the delegates puts OnReplaceCompleted first in the invocation list, so the
            // flags are already cleared when the caller's completed runs.
            XSV task = new XSV(SyncId, this, null, source, new ZALRELIN.Device.SyncCompletedHandler(OnReplaceCompleted) + completed, state);
            handle.AU(task);
            return task;
        }

        /// <summary>
        /// DH runs only on success and only while WY is not Detached. New and Replacing are cleared
        /// in every outcome, so even after a failed replace a modify request yields an SSV task.
        /// </summary>
        private void OnReplaceCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            if (e.Result == PRN.Success)
            {
                if (WY != RKQ.Detached)
                {
                    DH();
                }
            }
            flags &= ~(BNP.New | BNP.Replacing);
        }

        /// <summary>
        /// Identical to ReadArtwork.
        /// </summary>
        public XJN GetArtwork(GDN target, Size size, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            return ReadArtwork(target, size, completed, state);
        }

        /// <summary>
        /// Unlike the sync tasks, this task goes to handle.JU.ZW.I.QL rather than to handle.AU.
        /// </summary>
        public XJN ReadArtwork(GDN target, Size size, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            IOV task = new IOV(handle, this, target, size, completed, state);
            handle.JU.ZW.I.QL(task);
            return task;
        }

        /// <summary>
        /// The source is stored before the task is handed over, so HasArtwork reads true and
        /// NewArtworkSource stays non-null until OnArtworkSet runs.
        /// </summary>
        public XJN SetArtwork(KDN source, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            QT.NewArtworkSource = source;
            // OnArtworkSet comes first in the combined delegate, so the caller's handler already
            // sees NewArtworkSource cleared.
            YMN task = new YMN(new ZALRELIN.Device.SyncCompletedHandler(OnArtworkSet) + completed, state);
            handle.AU(task);
            return task;
        }

        /// <summary>
        /// Clears the pending source whatever the result, so a failed artwork change is not retried
        /// unless SetArtwork is called again.
        /// </summary>
        private void OnArtworkSet(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            QT.NewArtworkSource = null;
        }

        /// <summary>
        /// ExportFile and OpenFile both go through Handle.JU.JW and name the file by the record's
        /// Path, so they act on whatever Path holds at the moment of the call.
        /// </summary>
        public XJN ExportFile(GDN target, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            return Handle.JU.JW.Z(Path, target, completed, state);
        }

        public Stream OpenFile(AKN access, FileOptions options)
        {
            return Handle.JU.JW.QL(Path, access, options);
        }

        public LSV Handle
        {
            get { return handle; }
        }
        public BNP Flags
        {
            get { return flags; }
        }
        /// <summary>
        /// A new WMX builder is created on every read, so the identity is rebuilt each time from
        /// base.QY and base.JU.
        /// </summary>
        public FRX Identity
        {
            get
            {
                WMX builder = new WMX();
                return builder.I(base.QY, base.JU);
            }
        }
        public long Id
        {
            get { return QT.Id; }
            set { QT.Id = value; }
        }
        /// <summary>
        /// Prefers a nonzero SyncId and otherwise falls back to Id; a null record gives 0. For
        /// example, SyncId 0 with Id 42 gives 42, and SyncId 7 with Id 42 gives 7.
        /// </summary>
        public long SyncId
        {
            get
            {
                MediaRecord record = QT;
                if (record != null)
                {
                    if (record.SyncId != 0)
                        return record.SyncId;
                    return record.Id;
                }
                return 0;
            }
            // Writes to whichever field the getter would read. A record with SyncId 0 gets its Id
            // changed, so setting 9 leaves SyncId at 0 and makes Id 9.
            set
            {
                MediaRecord record = QT;
                if (record.SyncId != 0)
                    record.SyncId = value;
                else
                    record.Id = value;
            }
        }
        /// <summary>
        /// The explicit RJP member returns Id boxed as a long, not SyncId.
        /// </summary>
        object RJP.Id
        {
            get { return QT.Id; }
        }
        public long AlbumId
        {
            get { return QT.AlbumId; }
            set { QT.AlbumId = value; }
        }
        public long ArtistId
        {
            get { return QT.ArtistId; }
            set { QT.ArtistId = value; }
        }
        public long GenreId
        {
            get { return QT.GenreId; }
            set { QT.GenreId = value; }
        }
        public string ArtworkId
        {
            get { return QT.ArtworkId; }
            set { QT.ArtworkId = value; }
        }
        /// <summary>
        /// The four artwork_* values have no setter on NVV and can only be changed through the
        /// record's fields.
        /// </summary>
        public string ArtworkPath
        {
            get { return QT.artwork_path; }
        }
        public int ArtworkFormatId
        {
            get { return QT.artwork_format_id; }
        }
        public long ArtworkOffset
        {
            get { return QT.artwork_offset; }
        }
        public long ArtworkLength
        {
            get { return QT.artwork_length; }
        }
        public int Year
        {
            get { return QT.Year; }
            set { QT.Year = value; }
        }
        public int Season
        {
            get { return QT.Season; }
            set { QT.Season = value; }
        }
        public DateTime ReleasedDate
        {
            get { return QT.ReleasedDate; }
            set { QT.ReleasedDate = value; }
        }
        public int MediaKind
        {
            get { return QT.MediaKind; }
            set { QT.MediaKind = value; }
        }
        public int AlbumRating
        {
            get { return QT.AlbumRating; }
            set { QT.AlbumRating = value; }
        }
        public double Duration
        {
            get { return QT.Duration; }
            set { QT.Duration = value; }
        }
        public int Rating
        {
            get { return QT.Rating; }
            set { QT.Rating = value; }
        }
        public long FileSize
        {
            get { return QT.FileSize; }
            set { QT.FileSize = value; }
        }
        public DateTime AddedTime
        {
            get { return QT.AddedTime; }
            set { QT.AddedTime = value; }
        }
        public DateTime ModifiedTime
        {
            get { return QT.ModifiedTime; }
            set { QT.ModifiedTime = value; }
        }
        public KDN NewArtworkSource
        {
            get { return QT.NewArtworkSource; }
        }
        /// <summary>
        /// Pending artwork from SetArtwork counts first. Otherwise an ArtworkId counts only if
        /// something other than leading zeros remains, so "000" and "" give false while "0A1" gives
        /// true.
        /// </summary>
        public bool HasArtwork
        {
            get
            {
                if (QT.NewArtworkSource == null)
                {
                    if (QT.ArtworkId != null)
                        return !string.IsNullOrEmpty(QT.ArtworkId.TrimStart('0'));
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// PlayCount and SkipCount map to the user counters PlayCountUser and SkipCountUser; the
        /// recent counters have their own properties.
        /// </summary>
        public int PlayCount
        {
            get { return QT.PlayCountUser; }
            set { QT.PlayCountUser = value; }
        }
        public int SampleRate
        {
            get { return QT.SampleRate; }
            set { QT.SampleRate = value; }
        }
        public int BPM
        {
            get { return QT.BPM; }
            set { QT.BPM = value; }
        }
        public int AudioFormat
        {
            get { return QT.AudioFormat; }
            set { QT.AudioFormat = value; }
        }
        public int Bitrate
        {
            get { return QT.Bitrate; }
            set { QT.Bitrate = value; }
        }
        public int TrackNumber
        {
            get { return QT.TrackNumber; }
            set { QT.TrackNumber = value; }
        }
        public int TrackCount
        {
            get { return QT.TrackCount; }
            set { QT.TrackCount = value; }
        }
        public DateTime PurchasedDate
        {
            get { return QT.PurchasedDate; }
            set { QT.PurchasedDate = value; }
        }
        public string MimeType
        {
            get { return QT.MimeType; }
            set { QT.MimeType = value; }
        }
        public string Title
        {
            get { return QT.Title; }
            set { QT.Title = value; }
        }
        public string Comment
        {
            get { return QT.Comment; }
            set { QT.Comment = value; }
        }
        public string Copyright
        {
            get { return QT.Copyright; }
            set { QT.Copyright = value; }
        }
        public string Artist
        {
            get { return QT.Artist; }
            set { QT.Artist = value; }
        }
        public string Album
        {
            get { return QT.Album; }
            set { QT.Album = value; }
        }
        public string AlbumArtist
        {
            get { return QT.AlbumArtist; }
            set { QT.AlbumArtist = value; }
        }
        public string TitleSort
        {
            get { return QT.TitleSort; }
            set { QT.TitleSort = value; }
        }
        public string AlbumSort
        {
            get { return QT.AlbumSort; }
            set { QT.AlbumSort = value; }
        }
        public string ArtistSort
        {
            get { return QT.ArtistSort; }
            set { QT.ArtistSort = value; }
        }
        public string ComposerSort
        {
            get { return QT.ComposerSort; }
            set { QT.ComposerSort = value; }
        }
        public string AlbumArtistSort
        {
            get { return QT.AlbumArtistSort; }
            set { QT.AlbumArtistSort = value; }
        }
        public string Genre
        {
            get { return QT.Genre; }
            set { QT.Genre = value; }
        }
        public string Description
        {
            get { return QT.Description; }
            set { QT.Description = value; }
        }
        public string Composer
        {
            get { return QT.Composer; }
            set { QT.Composer = value; }
        }
        public string Grouping
        {
            get { return QT.Grouping; }
            set { QT.Grouping = value; }
        }
        /// <summary>
        /// Length is a second name for FileSize, and both read and write the same record field.
        /// </summary>
        public long Length
        {
            get { return QT.FileSize; }
            set { QT.FileSize = value; }
        }
        /// <summary>
        /// Read-only from outside; MediaRecord.From fills this for entries built from a file name.
        /// </summary>
        public string FileName
        {
            get { return QT.FileName; }
            private set { QT.FileName = value; }
        }
        public string Path
        {
            get { return QT.Path; }
            set { QT.Path = value; }
        }
        public string Extension
        {
            get { return QT.Extension; }
            set { QT.Extension = value; }
        }
        public QNP StoreMedium
        {
            get { return QT.StoreMedium; }
        }
        public ZALRELIN.Device.MediaType MediaType
        {
            get { return QT.MediaType; }
            set { QT.MediaType = value; }
        }
        public ZALRELIN.Device.MediaCategoryType Category
        {
            get { return QT.Category; }
            set { QT.Category = value; }
        }
        public bool Compilation
        {
            get { return QT.Compilation; }
            set { QT.Compilation = value; }
        }
        public int DiscNumber
        {
            get { return QT.DiscNumber; }
            set { QT.DiscNumber = value; }
        }
        public int DiscCount
        {
            get { return QT.DiscCount; }
            set { QT.DiscCount = value; }
        }
        public int EpisodeNumber
        {
            get { return QT.EpisodeNumber; }
            set { QT.EpisodeNumber = value; }
        }
        public int SkipCount
        {
            get { return QT.SkipCountUser; }
            set { QT.SkipCountUser = value; }
        }
        public int SkipCountRecent
        {
            get { return QT.SkipCountRecent; }
            set { QT.SkipCountRecent = value; }
        }
        public int Volume
        {
            get { return QT.Volume; }
            set { QT.Volume = value; }
        }
        public DateTime PlayedDate
        {
            get { return QT.PlayedDate; }
            set { QT.PlayedDate = value; }
        }
        public DateTime SkippedDate
        {
            get { return QT.SkippedDate; }
            set { QT.SkippedDate = value; }
        }
        public string FeedURL
        {
            get { return QT.FeedURL; }
            set { QT.FeedURL = value; }
        }
        public int PlayCountRecent
        {
            get { return QT.PlayCountRecent; }
            set { QT.PlayCountRecent = value; }
        }
        public int SkipWhenShuffling
        {
            get { return QT.SkipWhenShuffling; }
            set { QT.SkipWhenShuffling = value; }
        }
        public int RememberPlaybackPosition
        {
            get { return QT.RememberPlaybackPosition; }
            set { QT.RememberPlaybackPosition = value; }
        }
        public KPV Source
        {
            get { return QT.Source; }
        }
        public bool IsSynced
        {
            get { return QT.IsSynced; }
        }
        public Size Resolution
        {
            get { return QT.Resolution; }
        }
        /// <summary>
        /// Returns the record's live dictionary, not a copy. Changes made through it therefore show
        /// up in the text properties such as Title and Artist.
        /// </summary>
        public UPV Properties
        {
            get { return QT.properties; }
        }

        /// <summary>
        /// Holds an entry's data. Numbers, dates and paths are public fields, while text tags such
        /// as Title and Artist are kept in the properties dictionary rather than in fields.
        /// </summary>
        public class MediaRecord : NKQ
        {
            public long Id;
            public long SyncId;
            public string ArtworkId;
            public long AlbumId;
            public long ArtistId;
            public long GenreId;
            public long FileSize;
            public Size Resolution;
            public double Duration;
            public int Rating;
            public int Season;
            public int Year;
            public int PlayCountUser;
            public int PlayCountRecent;
            public int SampleRate;
            public int Bitrate;
            public int BPM;
            public int TrackNumber;
            public int TrackCount;
            public bool Compilation;
            public int DiscNumber;
            public int DiscCount;
            public int EpisodeNumber;
            public int SkipCountUser;
            public int SkipCountRecent;
            public int Volume;
            public int MediaKind;
            public int AlbumRating;
            public int SkipWhenShuffling;
            public int RememberPlaybackPosition;
            public int AudioFormat;
            public KPV Source;
            public bool IsSynced;

            public string artwork_path;
            public long artwork_offset;
            public long artwork_length;
            public int artwork_format_id;

            public string Path;
            public string FileName;
            public string Extension;

            public string AlbumSort;
            public string ArtistSort;
            public string ComposerSort;
            public string TitleSort;
            public string AlbumArtistSort;

            public DateTime AddedTime;
            public DateTime ModifiedTime;
            public DateTime PlayedDate;
            public DateTime SkippedDate;
            public DateTime PurchasedDate;
            public DateTime ReleasedDate;

            public ZALRELIN.Device.MediaType MediaType;
            public ZALRELIN.Device.MediaCategoryType Category;
            public bool is_video;

            /// <summary>
            /// Set by NVV.SetArtwork and cleared by its completion handler; while it is set,
            /// HasArtwork is true.
            /// </summary>
            public KDN NewArtworkSource;

            /// <summary>
            /// MimeType starts empty and StoreMedium starts at Library; From replaces MimeType
            /// using the extension.
            /// </summary>
            public string MimeType = string.Empty;
            public QNP StoreMedium = QNP.Library;
            public PropertyDictionary properties = new PropertyDictionary();

            public MediaRecord() { }

            /// <summary>
            /// Fills a fresh record from a file name. The name first goes through KEN.Z with '_',
            /// Id and SyncId both get one new value from VIV.adk, and Title, FileName and Extension
            /// come from NKN applied to the cleaned name.
            /// </summary>
            public void From(string fileName, ZALRELIN.Device.MediaCategoryType category)
            {
                fileName = KEN.Z(fileName, '_');
                // A name for which NKN.QL gives null or empty is rejected before any field is
                // touched, so a failed call leaves the record unchanged.
                if (string.IsNullOrEmpty(NKN.QL(fileName)))
                {
                    throw new ArgumentException(DAV.I(15700), DAV.I(15789));
                }

                long id = VIV.adk();
                Id = id;
                // Because SyncId starts equal to Id, NVV.SyncId returns this value; NVV's setter
                // writes SyncId unless this value is 0.
                SyncId = id;
                Title = NKN.Z(fileName);
                FileName = NKN.I(fileName);
                // Leading dots are trimmed from the QL result, and YKN.Z below looks up the MIME
                // type from this trimmed form.
                Extension = NKN.QL(fileName).TrimStart('.');

                Category = category;
                // One reading of the clock is used for both times, so a new record starts with
                // AddedTime equal to ModifiedTime.
                DateTime now = DateTime.Now;
                AddedTime = now;
                ModifiedTime = now;
                MimeType = YKN.Z(Extension);
            }

            /// <summary>
            /// The clone gets its own PropertyDictionary copied from this one, so later tag changes
            /// on either record do not reach the other.
            /// </summary>
            public override object Clone()
            {
                MediaRecord r = (MediaRecord)base.Clone();
                r.properties = new PropertyDictionary(properties);
                return r;
            }

            /// <summary>
            /// A missing key reads as an empty string, so unset tags such as Title are never null;
            /// a key that was stored with null still returns null.
            /// </summary>
            protected string GetValue(DSV key)
            {
                string value;
                if (properties.TryGetValue(key, out value))
                    return value;
                return string.Empty;
            }
            /// <summary>
            /// The indexer adds a new key or overwrites an existing one, so unlike
            /// PropertyDictionary.Add it never throws on a duplicate.
            /// </summary>
            protected void SetValue(DSV key, string value)
            {
                properties[key] = value;
            }

            #region Item<string>

            public string Title
            {
                get { return GetValue(DSV.I); }
                set { SetValue(DSV.I, value); }
            }
            public string Grouping
            {
                get { return GetValue(DSV.OL); }
                set { SetValue(DSV.OL, value); }
            }
            public string Comment
            {
                get { return GetValue(DSV.QL); }
                set { SetValue(DSV.QL, value); }
            }
            public string Copyright
            {
                get { return GetValue(DSV.KL); }
                set { SetValue(DSV.KL, value); }
            }
            public string Artist
            {
                get { return GetValue(DSV.DL); }
                set { SetValue(DSV.DL, value); }
            }
            public string Album
            {
                get { return GetValue(DSV.Z); }
                set { SetValue(DSV.Z, value); }
            }
            public string AlbumArtist
            {
                get { return GetValue(DSV.AL); }
                set { SetValue(DSV.AL, value); }
            }
            public string Genre
            {
                get { return GetValue(DSV.LL); }
                set { SetValue(DSV.LL, value); }
            }
            public string Description
            {
                get { return GetValue(DSV.PL); }
                set { SetValue(DSV.PL, value); }
            }
            public string Composer
            {
                get { return GetValue(DSV.VL); }
                set { SetValue(DSV.VL, value); }
            }
            public string FeedURL
            {
                get { return GetValue(DSV.BW); }
                set { SetValue(DSV.BW, value); }
            }

            #endregion
            /// <summary>
            /// Wraps a Dictionary&lt;DSV, string&gt; behind UPV and the non-generic collection
            /// interfaces. The copy constructor copies the entries, and because the values are
            /// strings the copy shares no mutable state with its source.
            /// </summary>
            public class PropertyDictionary : UPV, System.Collections.ICollection, System.Collections.IEnumerable
            {
                private Dictionary<DSV, string> properties;

                public PropertyDictionary()
                {
                    this.properties = new Dictionary<DSV, string>();
                }
                public PropertyDictionary(PropertyDictionary source)
                {
                    this.properties = new Dictionary<DSV, string>(source.properties);
                }

                #region Item<string>

                public System.Collections.ICollection Keys
                {
                    get
                    {
                        return properties.Keys;
                    }
                }
                public System.Collections.ICollection Values
                {
                    get
                    {
                        return properties.Values;
                    }
                }
                /// <summary>
                /// Unlike GetValue, reading a missing key throws KeyNotFoundException; setting a
                /// key adds or replaces it.
                /// </summary>
                public string this[DSV key]
                {
                    get
                    {
                        return properties[key];
                    }
                    set
                    {
                        properties[key] = value;
                    }
                }

                #endregion

                public int Count
                {
                    get
                    {
                        return properties.Count;
                    }
                }
                /// <summary>
                /// Both come from the inner Dictionary, which reports IsSynchronized as false.
                /// Callers that share it across threads need their own lock, for example on
                /// SyncRoot.
                /// </summary>
                public bool IsSynchronized
                {
                    get
                    {
                        return ((System.Collections.ICollection)properties).IsSynchronized;
                    }
                }
                public object SyncRoot
                {
                    get
                    {
                        return ((System.Collections.ICollection)properties).SyncRoot;
                    }
                }

                /// <summary>
                /// Follows the same missing-key rule as MediaRecord.GetValue: an absent key gives
                /// an empty string.
                /// </summary>
                internal string GetValue(DSV key)
                {
                    string value;
                    if (TryGetValue(key, out value))
                        return value;
                    return string.Empty;
                }
                public bool TryGetValue(DSV key, out string value)
                {
                    return properties.TryGetValue(key, out value);
                }

                /// <summary>
                /// Throws ArgumentException when kind is already present; use the indexer to
                /// overwrite an entry.
                /// </summary>
                public void Add(DSV kind, string value)
                {
                    properties.Add(kind, value);
                }
                public bool Contains(DSV key)
                {
                    return properties.ContainsKey(key);
                }
                /// <summary>
                /// Dictionary's enumerator also implements IDictionaryEnumerator, so Key, Value and
                /// Entry can be read while iterating. Changing the dictionary during iteration
                /// makes the next MoveNext throw.
                /// </summary>
                public System.Collections.IDictionaryEnumerator GetEnumerator()
                {
                    return properties.GetEnumerator();
                }
                /// <summary>
                /// Removing a key that is absent does nothing.
                /// </summary>
                public void Remove(DSV key)
                {
                    properties.Remove(key);
                }

                /// <summary>
                /// Delegates to Dictionary's non-generic CopyTo. It accepts KeyValuePair&lt;DSV,
                /// string&gt;, DictionaryEntry or object arrays, and throws for any other element
                /// type or when there is too little room after index.
                /// </summary>
                public void CopyTo(Array array, int index)
                {
                    ((System.Collections.ICollection)properties).CopyTo(array, index);
                }

                #region IEnumerable Members

                System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                {
                    return ((System.Collections.IEnumerable)properties).GetEnumerator();
                }

                #endregion
            }
        }
    }
    /// <summary>
    /// Keeps the NVV entries of one handle and answers lookups by a linear scan. The explicit INP
    /// members forward to the base list, so the interface sees the same items.
    /// </summary>
    class IVV : ZALRELIN.Device.DataItemList<NVV, DNP>, INP, System.Collections.ICollection, System.Collections.IEnumerable
    {
        private LSV handle;
        public IVV(LSV handle)
        {
            this.handle = handle;
        }
        /// <summary>
        /// The key must be a boxed long. A boxed int such as 5 fails the unboxing cast with
        /// InvalidCastException instead of matching Id 5.
        /// </summary>
        DNP INP.GetById(object key)
        {
            return GetById((long)key);
        }

        /// <summary>
        /// Returns the first entry whose Id matches, or null if none does; the cost grows with the
        /// length of the list.
        /// </summary>
        public NVV GetById(long id)
        {
            foreach (NVV entity in this)
            {
                if (entity.Id == id)
                    return entity;
            }

            return null;
        }

        /// <summary>
        /// string.Compare is case-sensitive and culture-aware, so "A.mp3" and "a.mp3" differ. Two
        /// nulls compare equal, so a null path matches the first entry whose Path is null.
        /// </summary>
        public DNP GetByPath(string path)
        {
            foreach (NVV entity in this)
            {
                if (string.Compare(entity.Path, path) == 0)
                    return entity;
            }

            return null;
        }

        /// <summary>
        /// The NVV constructor runs MediaRecord.From first, so a rejected name throws before
        /// anything is added; an accepted entry is added already flagged New.
        /// </summary>
        public DNP Add(string fileName, ZALRELIN.Device.MediaCategoryType category)
        {
            NVV entity = new NVV(handle, fileName, category);
            Add(entity);
            return entity;
        }

        public LSV Handle
        {
            get
            {
                return this.handle;
            }
        }

        #region IDataItemService Members

        bool INP.Contains(DNP item)
        {
            return base.Contains(item);
        }

        void INP.Clear()
        {
            base.Clear();
        }

        bool INP.Remove(DNP item)
        {
            return base.Remove(item);
        }

        void INP.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        DNP INP.this[int index]
        {
            get
            {
                return base[index];
            }
        }
        #endregion
    }
    partial class RVV
    {
        private OJV connection;
        /// <summary>
        /// Set when a full restart is asked for while connection.WL is true; Finish(true) then runs
        /// the restart. Finish(false), Reset and any Restart call that gets past the WL check clear
        /// it.
        /// </summary>
        private bool restartPending;

        private Dictionary<string, BQL> pendingItems = new Dictionary<string, BQL>();

        public RVV(OJV connection)
        {
            this.connection = connection;
        }

        public YMN Finish(bool apply, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            if (apply)
            {
                if (pendingItems.Count > 0)
                {
                    return YMN.YV(string.Empty, new YRN(I), completed, state);
                }

                if (restartPending)
                {
                    return Restart(completed, state);
                }
            }
            else
            {
                restartPending = false;
                pendingItems.Clear();
            }

            return new VJN(true, completed, state);
        }

        /// <summary>
        /// The casts throw InvalidCastException unless both arguments are AUX. The operation is
        /// only built here; it runs later through RunOperation.
        /// </summary>
        public YMN Move(BCX source, BCX target, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            MWL operation = new MWL(connection.ZW, (AUX)source, (AUX)target, string.Empty, KLL.QY, null, OAV.I);
            return YMN.YV(string.Empty, new ERN<AWL>(RunOperation), operation, completed, state);
        }

        /// <summary>
        /// connection.VW.XW(JUQ.QY) is paired with VW.NW(true) in the finally block, so NW runs
        /// even when NB throws. When the operation reports FV, a non-full restart runs inside this
        /// pair with its own nested XW/NW pair, and the returned result is still NB's.
        /// </summary>
        private bool RunOperation(YMN task, AWL operation)
        {
            bool result = false;
            connection.VW.XW(JUQ.QY);
            try
            {
                result = task.NB(operation);
                if (operation.FV)
                {
                    Restart(task, false);
                }
            }
            finally
            {
                connection.VW.NW(true);
            }
            return result;
        }

        /// <summary>
        /// The task body is RestartTask, which reads restartPending only when the task runs, so the
        /// choice between full and quick restart uses the flag's value at that moment.
        /// </summary>
        public YMN Restart(ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            return YMN.YV(string.Empty, new YRN(RestartTask), completed, state);
        }

        private bool RestartTask(YMN task)
        {
            return Restart(task, this.restartPending);
        }

        /// <summary>
        /// With full set and connection.WL true, nothing runs: restartPending is set and true is
        /// returned, so the restart waits for Finish(true). Otherwise the work happens only while
        /// task.KB holds, and restartPending is cleared at the end in every case.
        /// </summary>
        public bool Restart(YMN task, bool full)
        {
            bool restarted = false;
            if (full)
            {
                if (connection.WL)
                {
                    return restartPending = true;
                }
            }

            if (task.KB)
            {
                connection.VW.XW(JUQ.QY);
                try
                {
                    if (!connection.VW.PQ)
                    {
                        // When VW.PQ is false, a message is first posted to the task through WB;
                        // the restart still proceeds.
                        task.WB(DAV.I(15806), 0);
                    }
                    bool ready = true;
                    // A full restart first sends the LDB.WB request. If NB refuses it but the
                    // request reports ZL, the restart counts as done, and because ready is false
                    // the polling and the QB report below are skipped.
                    if (full)
                    {
                        XJN request = connection.VW.QW(LDB.WB, null, OAV.I);
                        ready = task.NB(request);
                        if (!ready && request.ZL)
                        {
                            restarted = true;
                        }
                    }

                    if (ready)
                    {
                        // Polling calls TB(30000) once before the first status query, then each
                        // pass queries UL. When NB accepts the status, TB(1000) runs and the FL
                        // call decides restarted. The loop ends on restarted or when KB turns
                        // false; otherwise it calls TB(3000) and tries again.
                        task.TB(30000);
                        while (task.KB)
                        {
                            XJN status = connection.VW.UL(KUQ.NB, 0, null, OAV.I);
                            if (task.NB(status))
                            {
                                task.TB(1000);
                                restarted = task.NB(connection.VW.FL(FUQ.SB, IntPtr.Zero, SDB.Z, null, OAV.I));
                            }

                            if (restarted || !task.KB)
                            {
                                break;
                            }
                            task.TB(3000);
                        }

                        // Reports JJN.NB when restarted and JJN.ZB otherwise, including when KB
                        // ended the loop early.
                        task.QB(DAV.I(15806), 0, 0.0, 0, (!restarted) ? JJN.ZB : JJN.NB);
                    }
                }
                finally
                {
                    connection.VW.NW(true);
                }
            }
            // This is also reached when KB was false from the start; in that case restarted stays
            // false and nothing was sent.
            this.restartPending = false;
            return restarted;
        }

        /// <summary>
        /// Clears the same state as Finish(false) but creates no task.
        /// </summary>
        public void Reset()
        {
            restartPending = false;
            pendingItems.Clear();
        }

        /// <summary>
        /// Returns the live dictionary, so items that callers add here are what Finish(true)
        /// counts.
        /// </summary>
        public Dictionary<string, BQL> PendingItems
        {
            get
            {
                return this.pendingItems;
            }
        }
    }
}

/*
 * Represents one media entry on a device as a view over an inherited PlayableMedia.MediaRecord,
 * with almost every property reading or writing that record directly. Changes reach the device
 * through queued operations. Commit chooses an add, remove or update operation from the row state,
 * and the artwork methods queue their own operations. The kinds flags (New, Deleting,
 * ArtworkChanging) are set here and cleared by completion callbacks, and they decide what Commit
 * may create. For example, an item that is still New and then deleted is accepted locally without
 * contacting the device.
 */
namespace ZALRELIN.Device.Apple
{
    using System;
    using System.Drawing;
    using System.IO;
    using ZALRELIN.Device.IOS;

    internal class MediaItem : DatabaseItem<PlayableMedia.MediaRecord>, IMediaProperties, IMediaItem, ITrackInfo, IArtworkManager, IAsyncManager, ICueClient, IDatabaseItem, IRecordHolder, IStoreItem, IDeviceFileAccess
    {
        private PhysicalDevice device;

        /// <summary>
        /// Builds an item for a file that is not yet on the device.
        /// </summary>
        public MediaItem(PhysicalDevice device, string fileName, MediaCategoryType category)
        {
            this.kinds = MediaItemPart.Unloaded;
            this.device = device;
            MediaCategoryType supportedCategories = device.Info.Capabilities.SupportedCategories;
            // When the device lacks the requested category, video subtypes fall back to Video and
            // Audiobook to Music. For example, Movie on a device supporting Video but not Movie
            // becomes Video. Other unsupported categories pass through unchanged.
            if ((supportedCategories & category) != category)
            {
                switch (category)
                {
                    case MediaCategoryType.Movie:
                    case MediaCategoryType.TVShow:
                    case MediaCategoryType.MusicVideo:
                    case MediaCategoryType.VideoPodcast:
                    case MediaCategoryType.HomeVideo:
                        category = MediaCategoryType.Video;
                        break;
                    case MediaCategoryType.Audiobook:
                        category = MediaCategoryType.Music;
                        break;
                }
            }
            this.mediaRecord.From(fileName, category);
            // New is set only after the record has been filled from the file name and category.
            this.kinds = MediaItemPart.New;
        }

        /// <summary>
        /// Field initializers run before either constructor body, so both constructors start at
        /// Unloaded. The record constructor leaves kinds there, so Commit never treats such an item
        /// as New.
        /// </summary>
        private MediaItemPart kinds = MediaItemPart.Unloaded;

        public MediaItem(PhysicalDevice device, PlayableMedia.MediaRecord record) : base(record)
        {
            this.device = device;
        }

        /// <summary>
        /// Swaps the record without touching kinds or the row state.
        /// </summary>
        public void SetRecord(PlayableMedia.MediaRecord record)
        {
            this.mediaRecord = record;
        }

        /// <summary>
        /// Queues whatever CreateCommitOperation returns and hands the same object back to the
        /// caller.
        /// </summary>
        public IAsyncOperation Commit(OperationCompleteHandler callback, object state)
        {
            AsyncOperation operation = this.CreateCommitOperation(callback, state);
            this.device.QueueOperation(operation);
            return operation;
        }

        /// <summary>
        /// Added always gives an Add transfer. Modified gives an update only for items that are not
        /// New. States not listed, or cases that build nothing, return null.
        /// </summary>
        internal AsyncOperation CreateCommitOperation(OperationCompleteHandler callback, object state)
        {
            DeviceOperation operation = null;
            switch (base.RowState)
            {
                case ItemState.Added:
                    operation = this.CreateTransferOperation(callback, state, OperationKind.Add, null);
                    break;
                case ItemState.Deleted:
                    // A non-New item is removed at most once at a time. Deleting is set here and
                    // cleared by OnDeleteComplete, so a second Commit during the removal returns
                    // null.
                    if ((this.kinds & MediaItemPart.New) != MediaItemPart.New)
                    {
                        if ((this.kinds & MediaItemPart.Deleting) != MediaItemPart.Deleting)
                        {
                            this.kinds |= MediaItemPart.Deleting;
                            PlaylistCollection playlists = this.device.Playlists;
                            if (playlists != null)
                            {
                                // The item is taken out of the device playlists before the removal
                                // operation is built, using the record Id rather than SyncId.
                                playlists.RemoveMedia(this.Id);
                            }
                            operation = this.CreateTransferOperation(callback, state, OperationKind.Remove, new AsyncOperationCallback(this.OnDeleteComplete));
                        }
                    }
                    else
                    {
                        // The item was never sent to the device, so the deletion is accepted
                        // locally and the caller's callback runs at once with Success and
                        // OperationKind.Remove.
                        this.AcceptChanges();
                        if (callback != null)
                        {
                            callback(this, new OperationCompleteEventArgs(state, this, AsyncResultCode.Success, 0, string.Empty, OperationKind.Remove));
                        }
                    }
                    break;
                case ItemState.Modified:
                    if ((this.kinds & MediaItemPart.New) != MediaItemPart.New)
                    {
                        operation = new MediaUpdateOperation(this.SyncId, this, callback, state);
                    }
                    break;
            }
            return operation;
        }

        private DeviceOperation CreateTransferOperation(OperationCompleteHandler callback, object state, OperationKind kind, AsyncOperationCallback completeCallback)
        {
            // ValidateOperation always returns true, so every transfer built here passes
            // validation.
            MediaTransferOperation operation = new MediaTransferOperation(this.SyncId, this, new OperationValidator(this.ValidateOperation), completeCallback, state, callback, kind);
            operation.Description = "MediaItemOperation";
            return operation;
        }

        private void OnDeleteComplete(object sender, AsyncCompleteEventArgs e)
        {
            // Only Deleting is cleared, whatever the result, so a failed removal can be retried by
            // another Commit.
            this.kinds &= ~MediaItemPart.Deleting;
        }

        private bool ValidateOperation(AsyncOperation operation, object state)
        {
            return true;
        }

        /// <summary>
        /// The source must be a StreamArtworkSource, or the cast throws InvalidCastException.
        /// FileSize takes the artwork length before the operation runs. OnArtworkSet is combined
        /// first, so it runs before the caller's callback. A null callback leaves only
        /// OnArtworkSet.
        /// </summary>
        public IAsyncOperation SetArtwork(ArtworkSource source, AsyncOperationCallback callback, object state)
        {
            this.kinds |= MediaItemPart.ArtworkChanging;
            this.FileSize = ((StreamArtworkSource)source).Length;
            AsyncOperationCallback completeCallback = new AsyncOperationCallback(this.OnArtworkSet);
            completeCallback += callback;
            ArtworkUpdateOperation operation = new ArtworkUpdateOperation(this.SyncId, this, null, source, completeCallback, state);
            this.device.QueueOperation(operation);
            return operation;
        }

        /// <summary>
        /// Accepts pending changes only on success and only while the item is attached. New and
        /// ArtworkChanging are cleared on every outcome, so afterwards Commit treats a Modified
        /// item as an update.
        /// </summary>
        private void OnArtworkSet(object sender, AsyncCompleteEventArgs e)
        {
            if (e.Result == AsyncResultCode.Success)
            {
                if (base.RowState != ItemState.Detached)
                {
                    this.AcceptChanges();
                }
            }
            this.kinds &= ~(MediaItemPart.New | MediaItemPart.ArtworkChanging);
        }

        public IAsyncOperation GetArtwork(IDataSink target, System.Drawing.Size size, AsyncOperationCallback callback, object state)
        {
            return this.ReadArtwork(target, size, callback, state);
        }

        public IAsyncOperation ReadArtwork(IDataSink target, System.Drawing.Size size, AsyncOperationCallback callback, object state)
        {
            // Unlike the other operations here, the read is queued on the connection's file queue
            // rather than the device queue.
            ArtworkReadOperation operation = new ArtworkReadOperation(this.device, this, target, size, callback, state);
            this.device.Info.Connect.File.QueueOperation(operation);
            return operation;
        }

        /// <summary>
        /// The new source is stored on the record at once, so HasArtwork turns true before the
        /// queued operation finishes.
        /// </summary>
        public IAsyncOperation ChangeArtwork(ArtworkSource source, AsyncOperationCallback callback, object state)
        {
            this.mediaRecord.NewArtworkSource = source;
            AsyncOperationCallback completeCallback = new AsyncOperationCallback(this.OnArtworkChanged);
            completeCallback += callback;
            AsyncOperation operation = new AsyncOperation(completeCallback, state);
            this.device.QueueOperation(operation);
            return operation;
        }

        private void OnArtworkChanged(object sender, AsyncCompleteEventArgs e)
        {
            // The source is cleared only when the thread finished in the Completed state. The cast
            // requires the event arguments to be ThreadCompleteEventArgs.
            if (((ThreadCompleteEventArgs)e).State == AsyncThread.ThreadState.Completed)
            {
                this.mediaRecord.NewArtworkSource = null;
            }
        }

        public IAsyncOperation CopyFromDevice(IDataSink target, AsyncOperationCallback callback, object state)
        {
            // Copies from the record's Path, which Location exposes.
            return this.Device.Info.Transfer.BeginCopy(this.Location, target, callback, state);
        }

        public Stream OpenStream(DeviceFileMode mode, FileOptions options)
        {
            return this.Device.Info.Transfer.OpenStream(this.Location, mode, options);
        }

        public PhysicalDevice Device
        {
            get
            {
                return this.device;
            }
        }

        /// <summary>
        /// Exposes the New, Deleting and ArtworkChanging flags that Commit and the artwork
        /// callbacks maintain.
        /// </summary>
        public MediaItemPart Kinds
        {
            get
            {
                return this.kinds;
            }
        }

        public ItemKey ItemKey
        {
            get
            {
                // A new key is built from the inherited dataFields and itemData on every read, so
                // it reflects the current field values.
                ItemKeyBuilder builder = new ItemKeyBuilder();
                return builder.Build(base.dataFields, base.itemData);
            }
        }

        /// <summary>
        /// Changing Id also changes SyncId's result while the record's SyncId is zero, and it
        /// changes the id that playlist removal uses.
        /// </summary>
        public long Id
        {
            get
            {
                return this.mediaRecord.Id;
            }
            set
            {
                this.mediaRecord.Id = value;
            }
        }

        /// <summary>
        /// Prefers the record's SyncId and falls back to Id when SyncId is zero. It returns 0 only
        /// when there is no record.
        /// </summary>
        public long SyncId
        {
            get
            {
                if (this.mediaRecord == null)
                {
                    return 0L;
                }
                if (this.mediaRecord.SyncId != 0L)
                {
                    return this.mediaRecord.SyncId;
                }
                return this.mediaRecord.Id;
            }
            // Writes to whichever field the getter reads. For example, with SyncId 0 and Id 5,
            // setting 9 changes Id to 9 and the getter then returns 9. Unlike the getter, this
            // setter does not check for a missing record.
            set
            {
                PlayableMedia.MediaRecord mediaRecord = this.mediaRecord;
                if (mediaRecord.SyncId != 0L)
                {
                    mediaRecord.SyncId = value;
                }
                else
                {
                    mediaRecord.Id = value;
                }
            }
        }

        /// <summary>
        /// Returns the Id boxed as a long, which is the type MediaCollection's
        /// IMediaCollection.GetItem unboxes.
        /// </summary>
        object IDeviceFileAccess.Id
        {
            get
            {
                return this.mediaRecord.Id;
            }
        }

        public long AlbumId
        {
            get
            {
                return this.mediaRecord.AlbumId;
            }
            set
            {
                this.mediaRecord.AlbumId = value;
            }
        }

        public long ArtistId
        {
            get
            {
                return this.mediaRecord.ArtistId;
            }
            set
            {
                this.mediaRecord.ArtistId = value;
            }
        }

        public long GenreId
        {
            get
            {
                return this.mediaRecord.GenreId;
            }
            set
            {
                this.mediaRecord.GenreId = value;
            }
        }

        public string ArtworkId
        {
            get
            {
                return this.mediaRecord.ArtworkId;
            }
            set
            {
                this.mediaRecord.ArtworkId = value;
            }
        }

        /// <summary>
        /// The artwork location fields below are read-only here and come straight from the record.
        /// </summary>
        public string artwork_path
        {
            get
            {
                return this.mediaRecord.artwork_path;
            }
        }

        public int artwork_format_id
        {
            get
            {
                return this.mediaRecord.artwork_format_id;
            }
        }

        public long artwork_offset
        {
            get
            {
                return this.mediaRecord.artwork_offset;
            }
        }

        public long artwork_length
        {
            get
            {
                return this.mediaRecord.artwork_length;
            }
        }

        public int Year
        {
            get
            {
                return this.mediaRecord.Year;
            }
            set
            {
                this.mediaRecord.Year = value;
            }
        }

        public int Season
        {
            get
            {
                return this.mediaRecord.Season;
            }
            set
            {
                this.mediaRecord.Season = value;
            }
        }

        public DateTime ReleasedDate
        {
            get
            {
                return this.mediaRecord.ReleasedDate;
            }
            set
            {
                this.mediaRecord.ReleasedDate = value;
            }
        }

        public int MediaKind
        {
            get
            {
                return this.mediaRecord.MediaKind;
            }
            set
            {
                this.mediaRecord.MediaKind = value;
            }
        }

        public int AlbumRating
        {
            get
            {
                return this.mediaRecord.AlbumRating;
            }
            set
            {
                this.mediaRecord.AlbumRating = value;
            }
        }

        public double Duration
        {
            get
            {
                return this.mediaRecord.Duration;
            }
            set
            {
                this.mediaRecord.Duration = value;
            }
        }

        public int Rating
        {
            get
            {
                return this.mediaRecord.Rating;
            }
            set
            {
                this.mediaRecord.Rating = value;
            }
        }

        /// <summary>
        /// Shares its record field with Size. SetArtwork also overwrites it with the artwork
        /// length.
        /// </summary>
        public long FileSize
        {
            get
            {
                return this.mediaRecord.FileSize;
            }
            set
            {
                this.mediaRecord.FileSize = value;
            }
        }

        public DateTime AddedTime
        {
            get
            {
                return this.mediaRecord.AddedTime;
            }
            set
            {
                this.mediaRecord.AddedTime = value;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return this.mediaRecord.ModifiedTime;
            }
            set
            {
                this.mediaRecord.ModifiedTime = value;
            }
        }

        /// <summary>
        /// Set by ChangeArtwork and cleared by OnArtworkChanged once the queued operation
        /// completes.
        /// </summary>
        public ArtworkSource NewArtworkSource
        {
            get
            {
                return this.mediaRecord.NewArtworkSource;
            }
        }

        /// <summary>
        /// True while a new artwork source is pending. Otherwise it is true when the ArtworkId
        /// still has characters after leading '0's are stripped. For example, "000" and "" give
        /// false, and "00A1" gives true.
        /// </summary>
        public bool HasArtwork
        {
            get
            {
                if (mediaRecord.NewArtworkSource != null)
                {
                    return true;
                }

                if (this.mediaRecord.ArtworkId != null)
                {
                    return !string.IsNullOrEmpty(this.mediaRecord.ArtworkId.TrimStart(new char[] { '0' }));
                }
                return false;
            }
        }

        public int PlayCountUser
        {
            get
            {
                return this.mediaRecord.PlayCountUser;
            }
            set
            {
                this.mediaRecord.PlayCountUser = value;
            }
        }

        public int SampleRate
        {
            get
            {
                return this.mediaRecord.SampleRate;
            }
            set
            {
                this.mediaRecord.SampleRate = value;
            }
        }

        public int BPM
        {
            get
            {
                return this.mediaRecord.BPM;
            }
            set
            {
                this.mediaRecord.BPM = value;
            }
        }

        public int AudioFormat
        {
            get
            {
                return this.mediaRecord.AudioFormat;
            }
            set
            {
                this.mediaRecord.AudioFormat = value;
            }
        }

        public int Bitrate
        {
            get
            {
                return this.mediaRecord.Bitrate;
            }
            set
            {
                this.mediaRecord.Bitrate = value;
            }
        }

        public int TrackNumber
        {
            get
            {
                return this.mediaRecord.TrackNumber;
            }
            set
            {
                this.mediaRecord.TrackNumber = value;
            }
        }

        public int TrackCount
        {
            get
            {
                return this.mediaRecord.TrackCount;
            }
            set
            {
                this.mediaRecord.TrackCount = value;
            }
        }

        public DateTime PurchasedDate
        {
            get
            {
                return this.mediaRecord.PurchasedDate;
            }
            set
            {
                this.mediaRecord.PurchasedDate = value;
            }
        }

        public string MimeType
        {
            get
            {
                return this.mediaRecord.MimeType;
            }
            set
            {
                this.mediaRecord.MimeType = value;
            }
        }

        public string Title
        {
            get
            {
                return this.mediaRecord.Title;
            }
            set
            {
                this.mediaRecord.Title = value;
            }
        }

        public string Comment
        {
            get
            {
                return this.mediaRecord.Comment;
            }
            set
            {
                this.mediaRecord.Comment = value;
            }
        }

        public string Copyright
        {
            get
            {
                return this.mediaRecord.Copyright;
            }
            set
            {
                this.mediaRecord.Copyright = value;
            }
        }

        public string Artist
        {
            get
            {
                return this.mediaRecord.Artist;
            }
            set
            {
                this.mediaRecord.Artist = value;
            }
        }

        public string Album
        {
            get
            {
                return this.mediaRecord.Album;
            }
            set
            {
                this.mediaRecord.Album = value;
            }
        }

        public string AlbumArtist
        {
            get
            {
                return this.mediaRecord.AlbumArtist;
            }
            set
            {
                this.mediaRecord.AlbumArtist = value;
            }
        }

        public string TitleSort
        {
            get
            {
                return this.mediaRecord.TitleSort;
            }
            set
            {
                this.mediaRecord.TitleSort = value;
            }
        }

        public string AlbumSort
        {
            get
            {
                return this.mediaRecord.AlbumSort;
            }
            set
            {
                this.mediaRecord.AlbumSort = value;
            }
        }

        public string ArtistSort
        {
            get
            {
                return this.mediaRecord.ArtistSort;
            }
            set
            {
                this.mediaRecord.ArtistSort = value;
            }
        }

        public string ComposerSort
        {
            get
            {
                return this.mediaRecord.ComposerSort;
            }
            set
            {
                this.mediaRecord.ComposerSort = value;
            }
        }

        public string AlbumArtistSort
        {
            get
            {
                return this.mediaRecord.AlbumArtistSort;
            }
            set
            {
                this.mediaRecord.AlbumArtistSort = value;
            }
        }

        public string Genre
        {
            get
            {
                return this.mediaRecord.Genre;
            }
            set
            {
                this.mediaRecord.Genre = value;
            }
        }

        public string Description
        {
            get
            {
                return this.mediaRecord.Description;
            }
            set
            {
                this.mediaRecord.Description = value;
            }
        }

        public string Composer
        {
            get
            {
                return this.mediaRecord.Composer;
            }
            set
            {
                this.mediaRecord.Composer = value;
            }
        }

        public string Grouping
        {
            get
            {
                return this.mediaRecord.Grouping;
            }
            set
            {
                this.mediaRecord.Grouping = value;
            }
        }

        /// <summary>
        /// Alias of FileSize: both read and write the record's FileSize.
        /// </summary>
        public long Size
        {
            get
            {
                return this.mediaRecord.FileSize;
            }
            set
            {
                this.mediaRecord.FileSize = value;
            }
        }

        public string FileName
        {
            get
            {
                return this.mediaRecord.FileName;
            }
            private set
            {
                this.mediaRecord.FileName = value;
            }
        }

        /// <summary>
        /// Maps to the record's Path. MediaCollection.GetItemByLocation, CopyFromDevice and
        /// OpenStream all use this value.
        /// </summary>
        public string Location
        {
            get
            {
                return this.mediaRecord.Path;
            }
            set
            {
                this.mediaRecord.Path = value;
            }
        }

        public string Extension
        {
            get
            {
                return this.mediaRecord.Extension;
            }
            set
            {
                this.mediaRecord.Extension = value;
            }
        }

        public StoreMedium StoreMedium
        {
            get
            {
                return this.mediaRecord.StoreMedium;
            }
        }

        public MediaType MediaType
        {
            get
            {
                return this.mediaRecord.MediaType;
            }
            set
            {
                this.mediaRecord.MediaType = value;
            }
        }

        /// <summary>
        /// The setter writes the category as given, without the device-support fallback applied in
        /// the first constructor.
        /// </summary>
        public MediaCategoryType Category
        {
            get
            {
                return this.mediaRecord.Category;
            }
            set
            {
                this.mediaRecord.Category = value;
            }
        }

        public bool Compilation
        {
            get
            {
                return this.mediaRecord.Compilation;
            }
            set
            {
                this.mediaRecord.Compilation = value;
            }
        }

        public int DiscNumber
        {
            get
            {
                return this.mediaRecord.DiscNumber;
            }
            set
            {
                this.mediaRecord.DiscNumber = value;
            }
        }

        public int DiscCount
        {
            get
            {
                return this.mediaRecord.DiscCount;
            }
            set
            {
                this.mediaRecord.DiscCount = value;
            }
        }

        public int EpisodeNumber
        {
            get
            {
                return this.mediaRecord.EpisodeNumber;
            }
            set
            {
                this.mediaRecord.EpisodeNumber = value;
            }
        }

        public int SkipCountUser
        {
            get
            {
                return this.mediaRecord.SkipCountUser;
            }
            set
            {
                this.mediaRecord.SkipCountUser = value;
            }
        }

        public int SkipCountRecent
        {
            get
            {
                return this.mediaRecord.SkipCountRecent;
            }
            set
            {
                this.mediaRecord.SkipCountRecent = value;
            }
        }

        public int Volume
        {
            get
            {
                return this.mediaRecord.Volume;
            }
            set
            {
                this.mediaRecord.Volume = value;
            }
        }

        public DateTime PlayedDate
        {
            get
            {
                return this.mediaRecord.PlayedDate;
            }
            set
            {
                this.mediaRecord.PlayedDate = value;
            }
        }

        public DateTime SkippedDate
        {
            get
            {
                return this.mediaRecord.SkippedDate;
            }
            set
            {
                this.mediaRecord.SkippedDate = value;
            }
        }

        public string FeedURL
        {
            get
            {
                return this.mediaRecord.FeedURL;
            }
            set
            {
                this.mediaRecord.FeedURL = value;
            }
        }

        public int PlayCountRecent
        {
            get
            {
                return this.mediaRecord.PlayCountRecent;
            }
            set
            {
                this.mediaRecord.PlayCountRecent = value;
            }
        }

        public int SkipWhenShuffling
        {
            get
            {
                return this.mediaRecord.SkipWhenShuffling;
            }
            set
            {
                this.mediaRecord.SkipWhenShuffling = value;
            }
        }

        public int RememberPlaybackPosition
        {
            get
            {
                return this.mediaRecord.RememberPlaybackPosition;
            }
            set
            {
                this.mediaRecord.RememberPlaybackPosition = value;
            }
        }

        /// <summary>
        /// Source, IsSynced and Resolution below are read-only and come straight from the record.
        /// </summary>
        public ContentSource Source
        {
            get
            {
                return this.mediaRecord.Source;
            }
        }

        public bool IsSynced
        {
            get
            {
                return this.mediaRecord.IsSynced;
            }
        }

        public System.Drawing.Size Resolution
        {
            get
            {
                return this.mediaRecord.Resolution;
            }
        }

        /// <summary>
        /// Returns the record's properties value without building anything new.
        /// </summary>
        public ClsXmlPropertyDictionary CustomProperties
        {
            get
            {
                return this.mediaRecord.properties;
            }
        }
    }
}

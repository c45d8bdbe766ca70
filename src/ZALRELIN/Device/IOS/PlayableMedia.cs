using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Medias;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A media file of the device library (song, video, ringtone, voice memo). Its data is one
    /// MediaRecord; saving turns its change state into a transaction task of its manager: an added
    /// item uploads its source file, a deleted one sends a delete of its track, a modified one an
    /// update.
    /// </summary>
    internal partial class PlayableMedia : DataItem<PlayableMedia.MediaRecord>, IPlayableMedia, IMedia, IFileMedia, IDataItem, IMobileItemSync, IThumbnailMedia, IBaseMetaInfo, IObjectIdKeyDataItem
    {
        /// <summary>
        /// Class name of the library rows the ATC delete and update operations name
        /// (delete_track, update_track).
        /// </summary>
        internal const string TrackClassName = "track";

        private MediaManageBase owner;
        private MediaAttributes attributes;
        private IFileProvider source;

        public PlayableMedia(MediaManageBase owner, MediaRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        /// <summary>
        /// A new media for a file to upload; the record is filled from the file name (see
        /// MediaRecord.From).
        /// </summary>
        public PlayableMedia(MediaManageBase owner, string fileName, MediaCategoryType category)
            : base(new MediaRecord())
        {
            this.owner = owner;
            this.Record.From(fileName, category);
        }

        public MediaManageBase Owner
        {
            get { return this.owner; }
        }

        public MediaAttributes Attributes
        {
            get { return this.attributes; }
            set { this.attributes = value; }
        }

        /// <summary>
        /// The file an added media uploads when it is saved (set by Put).
        /// </summary>
        public IFileProvider Source
        {
            get { return this.source; }
        }

        public long Id
        {
            get { return this.Record.Id; }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.Id; }
        }

        /// <summary>
        /// The id the device library knows the media by; the Id stands for it until the record
        /// has a SyncId of its own.
        /// </summary>
        public long SyncId
        {
            get { return this.Record.SyncId != 0 ? this.Record.SyncId : this.Record.Id; }
        }

        public string Title
        {
            get { return this.Record.Title; }
            set { this.Record.Title = value; }
        }

        public string Artist
        {
            get { return this.Record.Artist; }
            set { this.Record.Artist = value; }
        }

        public string Album
        {
            get { return this.Record.Album; }
            set { this.Record.Album = value; }
        }

        public string Genre
        {
            get { return this.Record.Genre; }
            set { this.Record.Genre = value; }
        }

        public int Year
        {
            get { return this.Record.Year; }
            set { this.Record.Year = value; }
        }

        public long AlbumId
        {
            get { return this.Record.AlbumId; }
        }

        public long ArtistId
        {
            get { return this.Record.ArtistId; }
        }

        public long GenreId
        {
            get { return this.Record.GenreId; }
        }

        public string FeedURL
        {
            get { return this.Record.FeedURL; }
        }

        public string ArtworkId
        {
            get { return this.Record.ArtworkId; }
            set { this.Record.ArtworkId = value; }
        }

        public MediaCategoryType Category
        {
            get { return this.Record.Category; }
        }

        public MediaType MediaType
        {
            get { return this.Record.MediaType; }
            set { this.Record.MediaType = value; }
        }

        /// <summary>
        /// Length in seconds.
        /// </summary>
        public double Duration
        {
            get { return this.Record.Duration; }
            set { this.Record.Duration = value; }
        }

        public string FileName
        {
            get { return this.Record.FileName; }
            set { this.Record.FileName = value; }
        }

        /// <summary>
        /// Extension of the media file, without its dot.
        /// </summary>
        public string Extension
        {
            get { return this.Record.Extension; }
            set { this.Record.Extension = value; }
        }

        /// <summary>
        /// Device path of the media file.
        /// </summary>
        public string Path
        {
            get { return this.Record.Path; }
            set { this.Record.Path = value; }
        }

        public DateTime AddedTime
        {
            get { return this.Record.AddedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return this.Record.ModifiedTime; }
        }

        public string artwork_path
        {
            get { return this.Record.artwork_path; }
        }

        public long artwork_offset
        {
            get { return this.Record.artwork_offset; }
        }

        public long artwork_length
        {
            get { return this.Record.artwork_length; }
        }

        public int artwork_format_id
        {
            get { return this.Record.artwork_format_id; }
        }

        /// <summary>
        /// Takes the data of a record (a copy of it) or of another media (a copy of its record and
        /// its attributes). The change state is left to the caller.
        /// </summary>
        public virtual void Assign(object source)
        {
            MediaRecord record = source as MediaRecord;
            PlayableMedia media = source as PlayableMedia;
            if (media != null)
            {
                record = media.Record;
                this.attributes = media.attributes;
            }
            if (record != null && !ReferenceEquals(record, this.Record))
            {
                this.Record = (MediaRecord)record.Clone();
            }
        }

        /// <summary>
        /// A detached copy with its own record.
        /// </summary>
        public virtual object Clone()
        {
            PlayableMedia clone = (PlayableMedia)this.MemberwiseClone();
            clone.Record = this.Record == null ? null : (MediaRecord)this.Record.Clone();
            clone.Detach();
            return clone;
        }

        /// <summary>
        /// The transaction task that carries this media's change to the device: an upload of the
        /// source for an added media, a delete or an update of its track otherwise. Null when there
        /// is nothing to save.
        /// </summary>
        public AsyncTask GetSaveTask(SyncItemCompletedHandler itemCompleted, object userState)
        {
            switch (this.ItemState)
            {
                case DataItemState.Added:
                    return new MediaUploadTask(this.SyncId, this, null, this.source, null, userState, itemCompleted);
                case DataItemState.Deleted:
                    {
                        TransactionTask task = new TransactionTask(this.Id, this, null, null, userState, itemCompleted, SyncItemAction.Delete);
                        task.ItemClassName = TrackClassName;
                        return task;
                    }
                case DataItemState.Modified:
                    {
                        TransactionTask task = new TransactionTask(this.Id, this, null, null, userState, itemCompleted, SyncItemAction.Modify);
                        task.ItemClassName = TrackClassName;
                        return task;
                    }
            }
            return null;
        }

        /// <summary>
        /// Saves this media alone: its task goes into a new transaction of the manager, which is
        /// committed at once.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);
            if (task == null)
            {
                return new DummyAsyncTask(true, completed, userState);
            }
            this.owner.BeginTransaction();
            this.owner.transaction.AddTask(task);
            return this.owner.Commit(null, userState);
        }

        /// <summary>
        /// Copies the media file from the device into the storage.
        /// </summary>
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(delegate(AsyncTask t, object state)
            {
                AFCFileService fileService = this.owner.Device.BaseDevice.FileService;
                using (Stream src = fileService.OpenRead(this.Path))
                using (Stream dest = storage.Create(FileOptions.SequentialScan))
                {
                    byte[] buffer = new byte[64 * 1024];
                    int read;
                    while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (t.IsCancelled)
                        {
                            return false;
                        }
                        dest.Write(buffer, 0, read);
                    }
                }
                return true;
            }, null, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Sets the file this media uploads when it is saved; an item already on the device is
        /// marked modified so the new file goes up with its next save.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            this.source = source;
            this.SetModified();
            return new DummyAsyncTask(true, completed, userState);
        }

        /// <summary>
        /// Reads the artwork of this media from the device and writes it, scaled to the
        /// resolution, into the storage.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            MediaThumbnailTask task = new MediaThumbnailTask(this.owner, this, storage, resolution, completed, userState);
            task.Start();
            return task;
        }
    }
}

namespace ZALRELIN.Device.IOS.Medias
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Threading;
    using ZALRELIN.Common;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Serialization;

    /// <summary>
    /// A transaction task that brings one media file into the device library. The media sync
    /// task of the commit builds its track operation (InitOperations, once the file's metadata is
    /// read) and, when the device asks for the asset, uploads the file through Upload with the
    /// device set (the artwork read from the file goes first); a subclass copies the file in
    /// OnWork.
    /// </summary>
    internal abstract class MediaTransactionTask : UploadTransactionTask
    {
        /// <summary>
        /// The folder new library files are given a unique name in (the iTunes layout: F00..F49).
        /// </summary>
        internal const string MUSIC_DIR = "/iTunes_Control/Music/";
        internal const string ARTWORK_UPLOAD_DIR = "Airlock/Media/Artwork/";
        private const int MusicFolderCount = 50;
        private static readonly Random random = new Random();

        private NSDictionary operation;

        /// <summary>Whether the track operation is to carry the metadata read from the file.</summary>
        internal bool needMetadata = true;
        /// <summary>The artwork read from the file, if any.</summary>
        internal byte[] artwork;
        /// <summary>The device path the artwork was uploaded to, if any.</summary>
        internal string artworkPath;

        protected MediaTransactionTask(object itemId, PlayableMedia media, AsyncTaskWorkCallback workCallback, IFileProvider source, SyncCompletedHandler completed, object userState, SyncItemCompletedHandler itemCompleted, SyncItemAction action)
            : base(itemId, media, workCallback, source, completed, userState, itemCompleted, action)
        {
            this.ItemClassName = PlayableMedia.TrackClassName;
        }

        public PlayableMedia Media
        {
            get { return (PlayableMedia)DataItem; }
        }

        /// <summary>
        /// The insert_track operation of this media for the sync plist; null until InitOperations
        /// has run.
        /// </summary>
        public NSDictionary Operation
        {
            get { return this.operation; }
        }

        /// <summary>
        /// Builds the insert_track operation of the media: the base record (AddBaseMedia: pid,
        /// dates, title, artwork id, the kind of media), the metadata of the record when
        /// needMetadata is set, the file size and the location of the file.
        /// </summary>
        internal void InitOperations()
        {
            PlayableMedia media = this.Media;
            PlayableMedia.MediaRecord record = media.Record;
            NSDictionary op = AddBaseMedia(media);
            NSDictionary item = (NSDictionary)op["item"];
            NSDictionary location = new NSDictionary();
            op.Add("location", location);
            if (this.needMetadata)
            {
                AddMetadata(item, record);
            }
            AddString(location, "kind", record.MimeType);
            item.Add("file_size", record.FileSize);
            this.operation = op;
        }

        /// <summary>
        /// The insert_track record of the media with its base fields, keyed by its SyncId.
        /// </summary>
        internal abstract NSDictionary AddBaseMedia(PlayableMedia media);

        /// <summary>
        /// Adds the metadata of the record to the "item" dictionary of a track operation (names,
        /// sort names, length in milliseconds, numbers that are set, rates).
        /// </summary>
        internal static void AddMetadata(NSDictionary item, PlayableMedia.MediaRecord record)
        {
            AddString(item, "artist", record.Artist);
            AddString(item, "album", record.Album);
            AddString(item, "album_artist", record.AlbumArtist);
            AddString(item, "genre", record.Genre);
            AddString(item, "composer", record.Composer);
            AddString(item, "comment", record.Comment);
            AddString(item, "copyright", record.Copyright);
            AddString(item, "grouping", record.Grouping);
            AddString(item, "sort_title", record.TitleSort);
            AddString(item, "sort_artist", record.ArtistSort);
            AddString(item, "sort_album", record.AlbumSort);
            AddString(item, "sort_album_artist", record.AlbumArtistSort);
            AddString(item, "sort_composer", record.ComposerSort);
            AddString(item, "podcast_url", record.FeedURL);
            item.Add("total_time_ms", (long)(record.Duration * 1000));
            if (record.Year > 0)
                item.Add("year", record.Year);
            if (record.TrackNumber > 0)
                item.Add("track_number", record.TrackNumber);
            if (record.TrackCount > 0)
                item.Add("track_count", record.TrackCount);
            if (record.DiscNumber > 0)
                item.Add("disc_number", record.DiscNumber);
            if (record.DiscCount > 0)
                item.Add("disc_count", record.DiscCount);
            if (record.Bitrate > 0)
                item.Add("bit_rate", record.Bitrate);
            if (record.SampleRate > 0)
                item.Add("sample_rate", record.SampleRate);
        }

        private static void AddString(NSDictionary dict, string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                dict.Add(key, value);
            }
        }

        /// <summary>
        /// A new artwork id, above every id of the library at the last load of the manager.
        /// </summary>
        protected long GenerateArtWorkID()
        {
            MediaManageBase owner = this.Media.Owner;
            return Interlocked.Increment(ref owner.maxArtworkId);
        }

        /// <summary>
        /// A library path no file has yet: a random F00..F49 folder and a random four-letter name
        /// with the media's extension.
        /// </summary>
        protected string GenerateUniFilePath(AFCFileService fileService, PlayableMedia media)
        {
            string ext = UnixPath.GetExtensionWithoutDot(media.FileName);
            while (true)
            {
                string name;
                int folder;
                lock (random)
                {
                    folder = random.Next(MusicFolderCount);
                    char[] letters = new char[4];
                    for (int i = 0; i < letters.Length; i++)
                    {
                        letters[i] = (char)('A' + random.Next(26));
                    }
                    name = new string(letters);
                }
                string dir = string.Format("{0}F{1:D2}", MUSIC_DIR, folder);
                string path = UnixPath.Combine(dir, string.IsNullOrEmpty(ext) ? name : name + "." + ext);
                if (!fileService.FileExists(path))
                {
                    return path;
                }
            }
        }

        /// <summary>
        /// Uploads the artwork read from the file, once, before the file itself.
        /// </summary>
        protected override void OnUploading(AMDevice device)
        {
            if (this.artwork != null && this.artwork.Length > 0 && this.artworkPath == null)
            {
                AFCFileService fileService = device.FileService;
                if (!fileService.DirectoryExists(ARTWORK_UPLOAD_DIR))
                    fileService.CreateDirectory(ARTWORK_UPLOAD_DIR);
                string path = UnixPath.Combine(ARTWORK_UPLOAD_DIR, this.Media.ArtworkId);
                using (Stream dest = fileService.Create(path))
                {
                    dest.Write(this.artwork, 0, this.artwork.Length);
                }
                this.artworkPath = path;
            }
        }
    }
}

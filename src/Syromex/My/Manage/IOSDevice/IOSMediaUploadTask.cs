/*
 * Copies one media file into a category-specific Airlock folder on an iOS device and builds the
 * record describing it. PrepareUploadTask first calls GatherMetaInfo, which runs DoMetaLookup at
 * most once per task. That lookup reads the source stream with a tag reader and then with a media
 * information service, merges both into the media's record and type flags, and picks a preview
 * thumbnail. Only when metadata was found does the copy run: on success the MediaFile is pointed
 * at the source file, and on failure the destination is deleted. Encode turns a MediaFile into a
 * JSON dictionary with a Metadata sub-dictionary of category flags.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

using ZALRELIN = Syromex.My.Manage;
using Syromex.My.Manage.Device;
using Syromex.My.Manage.Utilities;
using Syromex.Multimedia;
using Syromex.Multimedia.MediaExtensions;
using Syromex.Multimedia.MetaTags;
using Syromex.Multimedia.MediaInfo;
using Syromex.Utilities;
using Syromex.Utilities.Extensions;

namespace Syromex.My.Manage.IOSDevice
{
    internal class IOSMediaUploadTask : MediaUploadTask
    {
        /// <summary>
        /// Relative device folders: ringtones and voice memos get their own folder, and every other
        /// category goes to the media folder.
        /// </summary>
        internal const string AirlockMedia = @"Airlock/Media/";
        internal const string AirlockRingtone = @"Airlock/Ringtone/";
        internal const string AirlockVoiceMemo = @"Airlock/VoiceMemo/";
        /// <summary>
        /// Becomes true only at the end of a DoMetaLookup run that found tag data or media
        /// information; GatherMetaInfo returns it.
        /// </summary>
        private bool haveMeta = false;

        /// <summary>
        /// Instanciates a new task for copying one file to the device.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="media"></param>
        /// <param name="context"></param>
        /// <param name="options"></param>
        /// <param name="syncDoneCallback"></param>
        /// <param name="userData"></param>
        public IOSMediaUploadTask(object owner, MediaFile media, UploadContext context, UploadOptions options, SyncCompletedHandler syncDoneCallback, object userData)
            : base(owner, media, context, options, syncDoneCallback, userData, null, TaskPriority.Normal)
        {
        }

        /// <summary>
        /// Returns true only when a session exists, the task is not canceled, metadata was
        /// gathered, the copy succeeded and the base preparation also succeeded.
        /// </summary>
        protected override bool PrepareUploadTask(object owner)
        {
            bool result = false;
        
            if (session != null)
            {
                IFileSystem fs = session.FileSystem;
                if (!TaskCanceled)
                {
                    // Evaluated before GatherMetaInfo, so it is true on the first call for this
                    // task and false once a lookup has been marked done.
                    smsMusicFolderSupported = !haveDoneMetaLookup;
                    if (GatherMetaInfo())
                    {
                        string mediaFolder;
                        // For example, a Ringtone item goes to Airlock/Ringtone/ plus Target, and
                        // a Music item to Airlock/Media/ plus Target.
                        if (Media.MediaCategoryType == MediaCategoryType.Ringtone) mediaFolder = (AirlockRingtone);
                        else if (Media.MediaCategoryType == MediaCategoryType.VoiceMemo) mediaFolder = (AirlockVoiceMemo);
                        else mediaFolder = (AirlockMedia);
                        if (!fs.DirectoryExists(mediaFolder))
                            fs.CreateDirectory(mediaFolder);
                        string destPath = FileSystemUtilities.CombinePath(mediaFolder, Target.ToString());
                        // SourceFile is reassigned here, after the lookup, so DoMetaLookup read
                        // whatever SourceFile held before this call.
                        SourceFile = UploadFile(fs, Media);
                        IFileEntry destFile = fs.GetFile(destPath);
                        using (Stream src = SourceFile.Open(FileOptions.SequentialScan))
                        {
                            using (Stream dest = destFile.Open(FileOptions.SequentialScan))
                            {
                                result = CopyTo(src, dest);
                            }
                            // Added and modified times are copied from the source only when its
                            // time information is available; otherwise the destination's times are
                            // left untouched.
                            FileTimeInfo info = IOSFileSystem.GetFileInfo(SourceFile);
                            if (info != null)
                            {
                                destFile.AddedTime = info.AddedTime;
                                destFile.ModifiedTime = info.ModifiedTime;
                            }
                        }
                        if (result)
                        {
                            MediaFile media = Media;
                            // Only after a complete copy are the name, MIME type and data file of
                            // the media taken from the source file.
                            media.FileName = FileSystemUtilities.GetFileName(SourceFile);
                            media.MimeType = FileSystemUtilities.GetMimeType(SourceFile);
                            media.DataFile = SourceFile;
                        }
                        else
                        {
                            // On a failed copy, the temporary path (when one is set) and the
                            // destination file are both removed, so no partial file remains.
                            if (!String.IsNullOrEmpty(tempDestPath))
                                fs.DeleteFile(tempDestPath);
                            fs.DeleteFile(destPath);
                        }
                    }
                    else
                    {
                        // Without metadata nothing is copied and result stays false.
                        resultMessage = "cancel";
                    }
                }
            }
            // The &= operator evaluates the base call even when result is already false, so base
            // preparation runs in every case, including a missing session.
            result &= base.PrepareUploadTask(owner);
            return result;
        }

        /// <summary>
        /// Runs the lookup until it has been marked done, and raises OnMetaInfoGathered only when
        /// DoMetaLookup reports success; exceptions are logged, not thrown.
        /// </summary>
        public bool GatherMetaInfo()
        {
            try
            {
                if (!haveDoneMetaLookup)
                {
                    if (DoMetaLookup())
                        OnMetaInfoGathered();
                }
            }
            catch (Exception emet)
            {
                Logger.Error("Exception: [GatherMetaInfo] : ", emet);
            }
            // A call after a failed or canceled lookup returns false without retrying, while media
            // without a record is retried on each call.
            return haveMeta;
        }

        /// <summary>
        /// Converts a media file into a JSON structure.
        /// </summary>
        /// <param name="media"></param>
        /// <returns></returns>
        internal JsonDictionary Encode(MediaFile media)
        {
            // The top level holds Metadata, MediaType and PersistentId; Metadata holds the two
            // podcast flags, Title when non-empty, Size and the category flags.
            JsonDictionary result = new JsonDictionary();
            JsonDictionary metadata = new JsonDictionary();
            result.Add("Metadata", metadata);
            result.AddString("MediaType", "VRMedia");
            result.Add("PersistentId", media.PersistentId);
            metadata.Add("IsPodcast", media.IsPodcast);
            metadata.Add("IsVideoPodcast", media.IsVideoPodcast);
            if (!String.IsNullOrEmpty(media.Title))
                metadata.AddString("Title", media.Title);
            // An empty SizeText is overwritten on the media itself with GetDateTime().ToString()
            // before parsing, so Encode changes its input.
            if (String.IsNullOrEmpty(media.SizeText))
                media.SizeText = GetDateTime().ToString();
            long size = 0;
            // A value that does not parse yields 0: "1048576" gives Size 1048576, while "12 MB"
            // gives Size 0.
            bool b = long.TryParse(media.SizeText, out size);
            metadata.Add("Size", size);
            // Categories without a case add no category flag; Videos and iTunes_U also set
            // IsArtworkByUser and OpenInPlace.
            switch (media.MediaCategoryType)
            {
                case MediaCategoryType.Movies:
                    metadata.Add("IsMovie", true);
                    break;
                case MediaCategoryType.Videos:
                    metadata.Add("IsVideo", true);
                    metadata.Add("IsArtworkByUser", true);
                    metadata.Add("OpenInPlace", true);
                    break;
                case MediaCategoryType.Music:
                    metadata.Add("IsMusic", true);
                    break;
                case MediaCategoryType.Books:
                    metadata.Add("IsBook", true);
                    break;
                case MediaCategoryType.Podcasts:
                    metadata.Add("IsPodcastEpisode", true);
                    break;
                case MediaCategoryType.Photos:
                    metadata.Add("IsPhoto", true);
                    break;
                case MediaCategoryType.Audiobooks:
                    metadata.Add("IsAudiobook", true);
                    break;
                case MediaCategoryType.iTunes_U:
                    metadata.Add("HasBeenPlayed", true);
                    metadata.Add("IsArtworkByUser", true);
                    metadata.Add("OpenInPlace", true);
                    break;
                case MediaCategoryType.VoiceMemo:
                    metadata.Add("IsVoiceMemo", true);
                    break;
                case MediaCategoryType.Ringtone:
                    metadata.Add("IsRingTone", true);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Static helper that turns a parse exception into a logged error and a null result.
        /// </summary>
        private static AbstractMetaFile GatherMetaInfo(string path, Stream stream)
        {
            try
            {
                return StreamMetaFile.Create(path, stream);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception: [GatherMetaInfo] : ", ex);
                return null;
            }
        }

        /// <summary>
        /// Set at the start of a lookup, before any reading, so a lookup that is canceled or throws
        /// is not repeated.
        /// </summary>
        bool haveDoneMetaLookup = false;
        private bool DoMetaLookup()
        {
            MediaFile media = Media;
            if (!haveDoneMetaLookup)
            {
                // Without a record there is nowhere to store metadata, so nothing is read and the
                // lookup stays pending.
                if (media.HasRecord)
                {
                    haveDoneMetaLookup = true;
                    MediaFile.MediaRecord files = media.Record;
                    string filePath = media.FileName;
                    // Opened for random access; the using block disposes it on every exit,
                    // including the early cancellation returns.
                    using (Stream stream = PositionalStream.Create(SourceFile.Open(FileOptions.RandomAccess)))
                    {
                        // The starting position is restored before each reader, so the tag reader
                        // and the media information service both start from the same offset.
                        long pos = stream.Position;
                        AbstractMetaFile meta = null;
                        try
                        {
                            meta = StreamMetaFile.Create(filePath, stream);
                        }
                        catch (Exception exce)
                        {
                            Logger.Error(exce);
                        }
                        // A cancellation returns false before haveMeta is set.
                        if (TaskCanceled) return false;
                        if (meta != null)
                        {
                            // Tag-reported types are ORed into the existing flags, so flags
                            // already on the media are kept; a file with both video and audio
                            // gains both Movie and Music.
                            if ((meta.Properties.MediaTypes & TagLib.MediaTypes.Video) == TagLib.MediaTypes.Video)
                            {
                                media.MediaType |= MediaType.Movie;
                            }
                            if ((meta.Properties.MediaTypes & TagLib.MediaTypes.Audio) == TagLib.MediaTypes.Audio)
                            {
                                media.MediaType |= MediaType.Music;
                            }
                            if ((meta.Properties.MediaTypes & TagLib.MediaTypes.Photo) == TagLib.MediaTypes.Photo)
                            {
                                media.MediaType |= MediaType.Photo;
                            }
                            if ((meta.Properties.MediaTypes & TagLib.MediaTypes.Bdmv) == TagLib.MediaTypes.Bdmv)
                            {
                                media.MediaType |= MediaType.DVD;
                            }
                        }

                        IMediaInfo mediaMetaData = null;
                        byte[] thumbnailData = null;
                        try
                        {
                            stream.Position = pos;
                            IntPtr ptrIPC = IntPtr.Zero;
                            IRemoteMediaInfo mediaInfo = null;
                            try
                            {
                                mediaInfo = MediaInfoFactory.Create();
                                ComUnknown munk = ComUtilities.GetUnknown(mediaInfo);
                                // The raw interface pointer is recorded only to choose how
                                // mediaInfo is released in the finally block.
                                if (munk != null) ptrIPC = munk.Pointer;

                                ManagedStreamWrapper wraped = new ManagedStreamWrapper(stream, filePath, false);
                                IMediaInfo mediaObj_ = mediaInfo.GetMediaInfo(filePath, wraped, MediaSource.RemotePacket, MediaServiceOption.StreamFlag);
                                if (mediaObj_ != null)
                                {
                                    // A COM result is copied into a managed ComMediaInfo and the
                                    // COM object is released at once; a managed result is used as
                                    // is.
                                    if (Marshal.IsComObject(mediaObj_))
                                    {
                                        mediaMetaData = new ComMediaInfo(mediaObj_);
                                        ComUtilities.Release(mediaObj_);
                                    }
                                    else mediaMetaData = mediaObj_;
                                    // Any video stream replaces all type flags with Movie alone,
                                    // overriding what the tag reader added.
                                    if (mediaMetaData.VideoProperties != null)
                                    {
                                        media.MediaType = MediaType.Movie;
                                    }
                                }
                                if (TaskCanceled) return false;

                                if (mediaMetaData != null)
                                {
                                    // Thumbnails are requested only for Movie or Both; the stream
                                    // is rewound and wrapped again because the previous call
                                    // consumed it.
                                    if (media.MediaType == MediaType.Movie || media.MediaType == MediaType.Both)
                                    {
                                        stream.Position = pos;
                                        wraped = new ManagedStreamWrapper(stream, filePath, false);
                                        double seekTime = 0;
                                        // Asks for a 480 by 320 thumbnail, encodes it as JPEG
                                        // bytes and releases the native image.
                                        INetImage netImage = mediaInfo.GetThumbnail(filePath, wraped, 480, 320, MediaServiceOption.StreamFlag, ref seekTime);
                                        if (netImage != null)
                                        {
                                            using (Image image = NetImageConverter.ToImage(netImage))
                                            {
                                                thumbnailData = ImageUtilities.ToByteArray(image, System.Drawing.Imaging.ImageFormat.Jpeg);
                                            }
                                            ComUtilities.Release(netImage);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure of the media information service is only a warning;
                                // tag data, if present, still produces metadata below.
                                Logger.Warning("Exception...:", ex);
                            }
                            finally
                            {
                                // Rewinds even after an exception, so later reads see the starting
                                // offset.
                                stream.Position = pos;
                                if (mediaInfo != null)
                                {
                                    // ComUtilities.Release handles the object when no raw pointer
                                    // was obtained or it is not a COM wrapper; otherwise
                                    // FinalReleaseComObject drops all runtime-callable-wrapper
                                    // references at once.
                                    if (ptrIPC == IntPtr.Zero || !Marshal.IsComObject(mediaInfo))
                                    {
                                        ComUtilities.Release(mediaInfo);
                                    }
                                    else
                                    {
                                        int hr = Marshal.FinalReleaseComObject(mediaInfo);
                                    }
                                }
                            }

                            if (TaskCanceled) return false;

                            // At least one source of metadata is required; with neither, control
                            // falls through to return haveMeta, which is still false.
                            if (meta != null || mediaMetaData != null)
                            {
                                IContentInfo contentInfo = FileSystemUtilities.GetContentInfo(SourceFile);
                                if (contentInfo != null)
                                {
                                    // File size and times from the content info come first; the
                                    // size is replaced by the stream length after the merge.
                                    files.FileSize = contentInfo.FileSize;
                                    files.AddedTime = contentInfo.AddedTime;
                                    files.ModifiedTime = contentInfo.ModifiedTime;
                                }
                                GatherMetaInfo(files, filePath, meta, mediaMetaData);
                                files.FileSize = stream.Length;
                                // The embedded cover from the tags is used only when no video
                                // thumbnail was produced; a failure here is logged and the preview
                                // stays null.
                                if (thumbnailData == null)
                                {
                                    try
                                    {
                                        thumbnailData = GetThumbnailData(meta, filePath);
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.Warning("Notitle.GetThumbnailData", exc);
                                    }
                                }

                                // The preview and the success flag are set only on this path.
                                previewData = thumbnailData;
                                haveMeta = true;
                                return true;
                            }
                        }
                        finally
                        {
                            // meta is disposed on every exit from this block, including the
                            // cancellation returns.
                            if (meta != null) meta.Dispose();
                        }
                    }
                }
            }
            return haveMeta;
        }

        /// <summary>
        /// Returns the data of the first embedded picture, or null when there are no pictures or
        /// that data is empty.
        /// </summary>
        private byte[] GetThumbnailData(AbstractMetaFile meta, string filePath)
        {
            byte[] result = null;
            if (meta != null)
            {
                if (Ext.Length(meta.Tag.Pictures) > 0)
                {
                    IPicture firstPicture = meta.Tag.Pictures[0];
                    byte[] previewData1 = firstPicture.Data.Data;
                    if (previewData1 != null)
                    {
                        if (Ext.Length(previewData1) > 0)
                            result = previewData1;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fills the record in this order: tag fields first, then media information, which
        /// overwrites duration, bitrate, sample rate and, for video, the type. Last, the title
        /// falls back to the file name.
        /// </summary>
        private void GatherMetaInfo(MediaFile.MediaRecord files, string fileName, AbstractMetaFile meta, IMediaInfo mediaMetaData)
        {
            if (meta != null)
            {
                files.Bitrate = meta.Properties.AudioBitrate;
                files.SampleRate = meta.Properties.AudioSampleRate;
                files.Album = meta.Tag.Album;
                files.AlbumArtist = meta.Tag.FirstAlbumArtist;
                // The album artist falls back to the first performer when the tag has none.
                if (String.IsNullOrEmpty(files.AlbumArtist)) files.AlbumArtist = meta.Tag.FirstPerformer;

                files.Artist = meta.Tag.FirstPerformer;
                files.Copyright = meta.Tag.Copyright;
                files.Comment = meta.Tag.Comment;
                files.Composer = meta.Tag.FirstComposer;
                // Stored in seconds, so a 215500 ms track becomes 215.5.
                files.Duration = meta.Properties.Duration.TotalMilliseconds / 1000.0;
                if (!String.IsNullOrEmpty(meta.Tag.Title))
                    files.Title = meta.Tag.Title;
                files.DiscCount = (int)meta.Tag.DiscCount;
                files.DiscNumber = (int)meta.Tag.Disc;
                files.Genre = meta.Tag.FirstGenre;
                files.Grouping = meta.Tag.Grouping;
                files.AlbumSort = meta.Tag.AlbumSort;
                // Each sort field falls back to its display field when empty; for example, with no
                // AlbumSort tag, AlbumSort equals Album.
                if (String.IsNullOrEmpty(files.AlbumSort))
                    files.AlbumSort = files.Album;

                files.ArtistSort = meta.Tag.FirstPerformerSort;
                if (String.IsNullOrEmpty(files.ArtistSort))
                    files.ArtistSort = files.Artist;

                files.AlbumArtistSort = meta.Tag.FirstAlbumArtistSort;
                if (String.IsNullOrEmpty(files.AlbumArtistSort))
                    files.AlbumArtistSort = files.AlbumArtist;
                files.ComposerSort = meta.Tag.FirstComposerSort;
                if (String.IsNullOrEmpty(files.ComposerSort))
                    files.ComposerSort = files.Composer;
                files.TitleSort = meta.Tag.TitleSort;
                if (String.IsNullOrEmpty(files.TitleSort))
                    files.TitleSort = files.Title;
                files.TrackCount = (int)meta.Tag.TrackCount;
                files.TrackNumber = (int)meta.Tag.Track;
                files.Year = (int)meta.Tag.Year;
                // Unlike in DoMetaLookup, the record's type is rebuilt from None, and Audio takes
                // precedence over Video: a file reporting both gets only Music here.
                files.MediaType = MediaType.None;
                if ((meta.Properties.MediaTypes & TagLib.MediaTypes.Audio) == TagLib.MediaTypes.Audio)
                {
                    files.MediaType |= MediaType.Music;
                }
                else if ((meta.Properties.MediaTypes & TagLib.MediaTypes.Video) == TagLib.MediaTypes.Video)
                {
                    files.MediaType |= MediaType.Movie;
                }
                if ((meta.Properties.MediaTypes & TagLib.MediaTypes.Photo) == TagLib.MediaTypes.Photo)
                {
                    files.MediaType |= MediaType.Photo;
                }
                if ((meta.Properties.MediaTypes & TagLib.MediaTypes.Bdmv) == TagLib.MediaTypes.Bdmv)
                {
                    files.MediaType |= MediaType.DVD;
                }

                // The feed URL and the release and purchase dates come from the tag matching the
                // file's tag types, and are left unchanged when none is returned.
                MetaTag tag = meta.GetTag(meta.TagTypes);
                if (tag != null)
                {
                    files.FeedURL = tag.FeedUrl;
                    files.ReleasedDate = tag.ReleaseDate;
                    files.PurchasedDate = tag.PurchaseDate;
                }
            }
            if (mediaMetaData != null)
            {
                // A file the service recognized but the tags left typed as None defaults to Music.
                if (files.MediaType == MediaType.None)
                    files.MediaType = MediaType.Music;

                // A positive length from the service replaces the tag duration; zero or less keeps
                // the tag value.
                if (mediaMetaData.Length > 0)
                    files.Duration = mediaMetaData.Length;
                IAudioStreamInfo audioProperties = mediaMetaData.AudioProperties;
                if (audioProperties != null)
                {
                    files.Bitrate = audioProperties.Bitrate;
                    files.SampleRate = audioProperties.SampleRate;
                    files.AudioFormat = (int)audioProperties.FourCC;
                }
                // A video stream sets the resolution and forces the type to Movie, even over the
                // Music set above.
                IVideoStreamInfo videoProperties = mediaMetaData.VideoProperties;
                if (videoProperties != null)
                {
                    files.Resolution = new Size(videoProperties.Width, videoProperties.Height);
                    files.MediaType = MediaType.Movie;
                }
            }
            // The title comes from the file name; if that call throws ArgumentException, the tail
            // returned by GetValidTailString is cut from the end of the name instead.
            if (String.IsNullOrEmpty(files.Title))
            {
                try
                {
                    files.Title = FileSystemUtilities.GetFileTitle(fileName);
                }
                catch (ArgumentException)
                {
                    string validTail = StringUtilities.GetValidTailString(fileName, '_');
                    files.Title = fileName.Remove(fileName.Length - validTail.Length, validTail.Length);
                }
            }
        }
    }
}

/*
 * Copies a local media file into a stream on a device connection and gathers the metadata for that
 * file first. XSV reads the file through the multimedia library's meta-file reader and a separate
 * media-info service, which supplies formats and a video thumbnail. It merges both results into
 * the NVV's MediaRecord and caches the outcome in two flags, so the read happens at most once per
 * instance. I(object) triggers that read, performs the copy and, on success, records the copied
 * item before deferring to the base class. NSV wraps a device session: most of its members forward
 * to JAN, and a shared lock object guards lazy creation of the OOV database.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using A;
using B;
using D;
using DAV = II.DAV;
using LSV = B.LSV;
using MMV = B.MMV;
using NVV = B.NVV;
using OMN = B.OMN;
using OOV = B.OOV;

using ZALRELIN = Syromex.Multimedia;
namespace A
{
    /// <summary>
    /// Media-specific SSV: the constructor fixes the category to SRN.Media and passes null in the
    /// base slot before it, forwarding every other argument unchanged.
    /// </summary>
    class XSV : SSV
    {
        internal const string lm = "Airlock/Media/";
        /// <summary>
        /// Set at the start of the first ReadMediaInfo call, before anything is read, so a read
        /// that throws or is cancelled is never attempted again.
        /// </summary>
        bool mediaInfoRead;
        /// <summary>
        /// True only after ReadMediaInfo has filled the record from at least one source; YV()
        /// returns this cached value.
        /// </summary>
        bool mediaInfoValid;
        public XSV(object I, NVV Z, OMN DL, KDN LL, ZALRELIN.Device.SyncCompletedHandler WL, object QL)
            : base(I, Z, DL, LL, WL, QL, null, SRN.Media)
        {
        }
        /// <summary>
        /// Copies the media file to the connection when wv exists and media info is valid, then
        /// always runs base.I. The result is true only when both the copy and the base step
        /// succeed.
        /// </summary>
        protected override bool I(object I)
        {
            bool ret = false;
            if (this.wv != null)
            {
                RVL connection = this.wv.I;
                if (!this.ZL)
                {
                    // lg is true when media info has not been read yet, captured before YV() can
                    // set mediaInfoRead.
                    this.lg = !this.mediaInfoRead;
                    if (this.YV())
                    {
                        // The DAV.I(24324) path is checked with PL, and SL is called on it when PL
                        // returns false, so this happens before any file under that path is
                        // opened.
                        if (!connection.PL(DAV.I(24324)))
                        {
                            connection.SL(DAV.I(24324));
                        }
                        // remotePath joins that path with this item's YV value through KEN.DL.
                        string remotePath = KEN.DL(DAV.I(24324), ((RMV)this).YV.ToString());
                        ((MMV)this).YV = base.YV(connection, ((SSV)this).YV.AL);
                        {
                            // Both streams are disposed before ret is examined, so the output
                            // stream is closed whether or not the copy succeeded.
                            using (Stream inputStream = ((MMV)this).YV.HL(FileOptions.SequentialScan))
                            {
                                using (Stream outputStream = connection.BL(remotePath))
                                {
                                    ret = this.YV(inputStream, outputStream);
                                }
                            }
                        }
                        if (ret)
                        {
                            ((SSV)this).YV.TL = ((MMV)this).YV;
                        }
                        else
                        {
                            // After a failed copy, DL is passed to QL only when it is set, while
                            // remotePath always is.
                            if (!string.IsNullOrEmpty(this.DL))
                            {
                                connection.QL(this.DL);
                            }
                            connection.QL(remotePath);
                        }
                    }
                    else
                    {
                        // Invalid media info skips the copy entirely; WL receives the DAV.I(24526)
                        // string and ret stays false.
                        this.WL = DAV.I(24526);
                    }
                }
            }
            // base.I runs on every path, including when wv is null or ZL is true; in those cases
            // ret is already false, so the result is false whatever the base returns.
            ret &= base.I(I);
            return ret;
        }
        /// <summary>
        /// Performs the media-info read at most once and calls ack() only when that read returns
        /// true. Exceptions are logged and swallowed, and the cached validity is returned, so a
        /// later call after a failure returns false without retrying.
        /// </summary>
        public bool YV()
        {
            try
            {
                if (!this.mediaInfoRead)
                {
                    if (this.ReadMediaInfo())
                    {
                        ack();
                    }
                }
            }
            catch (Exception e)
            {
                JKN.I(DAV.I(27035), e);
            }
            return this.mediaInfoValid;
        }
        /// <summary>
        /// Builds an FRX description of a record: a nested FRX under DAV.I(25248) holds the
        /// identifiers and per-category flags, while JT and a fixed DAV value sit at the top level.
        /// </summary>
        internal FRX YV(NVV I)
        {
            FRX ret = new FRX();
            FRX idv = new FRX();
            ret.Add(DAV.I(25248), idv);
            ret.I(DAV.I(24475), DAV.I(25295));
            ret.Add(DAV.I(24519), I.JT);
            idv.Add(DAV.I(24661), I.QW);
            idv.Add(DAV.I(24686), I.BW);
            if (!string.IsNullOrEmpty(I.DW))
            {
                idv.I(DAV.I(26055), I.DW);
            }
            {
                // When JU is empty it is filled on the passed NVV itself from acj(), so the
                // caller's record keeps the generated value.
                if (string.IsNullOrEmpty(I.JU)) {
				    I.JU = this.acj().ToString();
			    }
                long id = 0;
                // A JU that does not parse as a long leaves id at 0; for example "12a" yields 0,
                // which is still added.
                bool success = long.TryParse(I.JU, out id);
                idv.Add(DAV.I(25858), id);
                // Each listed category adds its own flag. Video and TVShow also both add the
                // DAV.I(25517) and DAV.I(25552) flags, and categories not listed add nothing.
                switch (I.DI)
                {
                    case ZALRELIN.Device.MediaCategoryType.Podcast:
                        idv.Add(DAV.I(25475), true);
                        break;
                    case ZALRELIN.Device.MediaCategoryType.Video:
                        idv.Add(DAV.I(25441), true);
                        idv.Add(DAV.I(25517), true);
                        idv.Add(DAV.I(25552), true);
                        break;
                    case ZALRELIN.Device.MediaCategoryType.VoiceMemo:
                        idv.Add(DAV.I(25593), true);
                        break;
                    case ZALRELIN.Device.MediaCategoryType.Audiobook:
                        idv.Add(DAV.I(25490), true);
                        break;
                    case ZALRELIN.Device.MediaCategoryType.Movies:
                        idv.Add(DAV.I(25666), true);
                        break;
                    case ZALRELIN.Device.MediaCategoryType.HomeVideo:
                        idv.Add(DAV.I(25689), true);
                        break;
                    case ZALRELIN.Device.MediaCategoryType.MusicVideo:
                        idv.Add(DAV.I(25737), true);
                        break;
                    case ZALRELIN.Device.MediaCategoryType.TVShow:
                        idv.Add(DAV.I(25766), true);
                        idv.Add(DAV.I(25517), true);
                        idv.Add(DAV.I(25552), true);
                        break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Wraps the path and stream in an SSV.PSV for the meta-file reader; a reader failure is
        /// logged, and MYV.I is returned in place of a meta file.
        /// </summary>
        static ZALRELIN.MetaTags.AbstractMetaFile OpenMetaFile(string path, Stream stream)
        {
            SSV.PSV fileAbstraction = new SSV.PSV(path, stream);
            try
            {
                return ZALRELIN.MetaTags.AbstractMetaFile.Create(fileAbstraction);
            }
            catch (Exception e)
            {
                JKN.I(DAV.I(27084), e);
            }
            return MYV.I;
        }
        /// <summary>
        /// Gathers media info from two readers over one stream, restoring the position to readPos
        /// before each pass and at the end. Returns true when it fills the record, and false when
        /// ZL becomes true partway through or when neither reader produced anything.
        /// </summary>
        bool ReadMediaInfo()
        {
            if (!this.mediaInfoRead)
            {
                // Setting the flag first means any later call, or a reentrant one, skips straight
                // to returning mediaInfoValid.
                this.mediaInfoRead = true;
                NVV mnr = ((SSV)this).YV;
                NVV.MediaRecord info = mnr.QT;
                string filePath = mnr.AL;
                using (Stream inputStream = LDN.IW(((MMV)this).YV.HL(FileOptions.RandomAccess)))
                {
                    // The starting position is saved because the meta-file reader, the media-info
                    // call and the thumbnail call all consume this same stream.
                    long readPos = inputStream.Position;
                    ZALRELIN.MetaTags.AbstractMetaFile fileForRead = OpenMetaFile(filePath, inputStream);
                    // ZL is checked after each costly step, and a true value abandons the read
                    // with mediaInfoValid left false.
                    if (this.ZL)
                    {
                        return false;
                    }
                    if (fileForRead != null)
                    {
                        // Media-type bits from the meta file are OR-ed into LW, so a file
                        // reporting both audio and video gets Video | Music.
                        if ((fileForRead.Properties.MediaTypes & ZALRELIN.MetaTags.MediaTypes.Video) == ZALRELIN.MetaTags.MediaTypes.Video)
                        {
                            mnr.LW |= ZALRELIN.Device.MediaType.Video;
                        }
                        if ((fileForRead.Properties.MediaTypes & ZALRELIN.MetaTags.MediaTypes.Audio) == ZALRELIN.MetaTags.MediaTypes.Audio)
                        {
                            mnr.LW |= ZALRELIN.Device.MediaType.Music;
                        }
                        if ((fileForRead.Properties.MediaTypes & ZALRELIN.MetaTags.MediaTypes.Photo) == ZALRELIN.MetaTags.MediaTypes.Photo)
                        {
                            mnr.LW |= ZALRELIN.Device.MediaType.Photo;
                        }
                        if ((fileForRead.Properties.MediaTypes & ZALRELIN.MetaTags.MediaTypes.Application) == ZALRELIN.MetaTags.MediaTypes.Application)
                        {
                            mnr.LW |= ZALRELIN.Device.MediaType.APP;
                        }
                    }
                    XJR mediaInfo = XYV.I;
                    byte[] thumbnail = MAV.I;
                    try
                    {
                        inputStream.Position = readPos;
                        // The threading model defaults to multithreaded and is replaced only when
                        // IYV.I returns a non-null HJW. It decides how the remote service is
                        // released in the finally block.
                        GJW prevThreadingModel = GJW.CoInitMultithreaded;
                        ZALRELIN.MediaInfo.IRemoteMediaInfo mediaInfoRemote = NYV.I;
                        try
                        {
                            mediaInfoRemote = ESR.I();

                            HJW t = IYV.I(mediaInfoRemote);
                            if (t != null)
                            {
                                prevThreadingModel = t.DL;
                            }

                            LTW inputStreamForRead = new LTW(inputStream, filePath, false);
                            XJR msiMediaInfo = mediaInfoRemote.GetMediaInfo(filePath, inputStreamForRead, EHR.Default, FAR.StreamVideo);
                            if (msiMediaInfo != null)
                            {
                                // A COM result is wrapped in YJR and the raw object is handed to
                                // XJW.I; a managed result is used directly.
                                if (Marshal.IsComObject(msiMediaInfo))
                                {
                                    mediaInfo = new YJR(msiMediaInfo);
                                    XJW.I(msiMediaInfo);
                                }
                                else
                                {
                                    mediaInfo = msiMediaInfo;
                                }
                                // A video format from the media-info service replaces every flag
                                // in LW with Video alone, overriding the bits set from the meta
                                // file.
                                if (mediaInfo.PL != null)
                                {
                                    mnr.LW = ZALRELIN.Device.MediaType.Video;
                                }
                            }
                            if (this.ZL)
                            {
                                return false;
                            }
                            // The stream is rewound and a new LTW wrapper is made, so the
                            // thumbnail call reads from the same start as GetMediaInfo.
                            inputStream.Position = readPos;
                            inputStreamForRead = new LTW(inputStream, filePath, false);
                            if (mediaInfo != null)
                            {
                                // A thumbnail is requested only when LW is exactly Video or Video
                                // | Music; a value such as Video | Photo gets none here.
                                if (mnr.LW == ZALRELIN.Device.MediaType.Video || mnr.LW == (ZALRELIN.Device.MediaType.Music | ZALRELIN.Device.MediaType.Video))
                                {
                                    double thumbnailPos = 0;
                                    // The native thumbnail is requested at 480 by 320 with
                                    // thumbnailPos starting at 0. It is converted to an Image and
                                    // encoded as JPEG bytes before the native object goes to
                                    // XJW.I.
                                    ONR nativeThumbnail = mediaInfoRemote.GetThumbnail(filePath, inputStreamForRead, 480, 320, FAR.StreamVideo, ref thumbnailPos);
                                    if (nativeThumbnail != null)
                                    {
                                        using (Image image = PNR.I(nativeThumbnail))
                                        {
                                            thumbnail = LEN.I(image, ImageFormat.Jpeg);
                                        }
                                        XJW.I(nativeThumbnail);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures in either media-info call are logged and not rethrown;
                            // whatever mediaInfo and thumbnail held before the failure is still
                            // used below.
                            JKN.Z(DAV.I(27127), ex);
                        }
                        finally
                        {
                            inputStream.Position = readPos;
                            if (mediaInfoRemote != null)
                            {
                                // When the saved model is multithreaded or the service is not a
                                // COM object, XJW.I handles the release. Otherwise
                                // Marshal.FinalReleaseComObject drops every
                                // runtime-callable-wrapper reference at once.
                                if (prevThreadingModel == GJW.CoInitMultithreaded || !Marshal.IsComObject(mediaInfoRemote))
                                {
                                    XJW.I(mediaInfoRemote);
                                }
                                else
                                {
                                    Marshal.FinalReleaseComObject(mediaInfoRemote);
                                }
                            }
                        }

                        if (this.ZL)
                        {
                            return false;
                        }

                        // The record is filled when at least one reader gave a result. When
                        // neither did, control falls through to return mediaInfoValid, which is
                        // still false.
                        if (fileForRead != null || mediaInfo != null)
                        {
                            // File-system size and times are set before FillMediaRecord, and the
                            // size is then overwritten with the stream length, so the stream's
                            // length is what the record keeps.
                            TUX fileSystem = RYV.I(((MMV)this).YV);
                            if (fileSystem != null)
                            {
                                info.FileSize = ((EUX)fileSystem).JL;
                                info.AddedTime = ((UUX)fileSystem).LL;
                                info.ModifiedTime = ((UUX)fileSystem).WL;
                            }
                            this.FillMediaRecord(info, filePath, fileForRead, mediaInfo);
                            info.FileSize = inputStream.Length;
                            // With no video thumbnail, the first embedded picture from the meta
                            // file is tried; a failure there is logged and the thumbnail stays
                            // null.
                            if (thumbnail == null)
                            {
                                try
                                {
                                    thumbnail = this.GetEmbeddedPicture(fileForRead, filePath);
                                }
                                catch (Exception e)
                                {
                                    JKN.Z(DAV.I(27166), e);
                                }
                            }
                            this.lh = thumbnail;
                            this.mediaInfoValid = true;
                            return true;
                        }
                    }
                    finally
                    {
                        // fileForRead is disposed here on every exit after this try begins,
                        // including the early returns taken when ZL is true.
                        if (fileForRead != null)
                        {
                            fileForRead.Dispose();
                        }
                    }
                }
            }
            return this.mediaInfoValid;
        }
        /// <summary>
        /// Returns only the first attached picture's bytes, and only when at least one picture
        /// exists and its data is non-empty; otherwise it returns MAV.I.
        /// </summary>
        byte[] GetEmbeddedPicture(ZALRELIN.MetaTags.AbstractMetaFile metaFile, string path)
        {
            byte[] thumbnail = MAV.I;
            if (metaFile != null)
            {
                if (SYV.I(metaFile.Tag.Pictures) > 0)
                {
                    ZALRELIN.MetaTags.IPicture firstPicture = metaFile.Tag.Pictures[0];
                    byte[] pictureData = firstPicture.Data.Data;
                    if (pictureData != null)
                    {
                        if (BAV.I(pictureData) > 0)
                        {
                            return pictureData;
                        }
                    }
                }
            }
            return thumbnail;
        }
        /// <summary>
        /// Copies tag data from the meta file, then lets the media-info result fill gaps and
        /// override audio and video details, and finally guarantees a title derived from the path.
        /// </summary>
        void FillMediaRecord(NVV.MediaRecord record, string path, ZALRELIN.MetaTags.AbstractMetaFile metaFile, XJR mediaInfo)
        {
            if (metaFile != null)
            {
                record.Bitrate = metaFile.Properties.AudioBitrate;
                record.SampleRate = metaFile.Properties.AudioSampleRate;
                record.Album = metaFile.Tag.Album;
                record.AlbumArtist = metaFile.Tag.FirstAlbumArtist;
                if (string.IsNullOrEmpty(record.AlbumArtist))
                {
                    record.AlbumArtist = metaFile.Tag.FirstPerformer;
                }
                record.Artist = metaFile.Tag.FirstPerformer;
                record.Copyright = metaFile.Tag.Copyright;
                record.Comment = metaFile.Tag.Comment;
                record.Composer = metaFile.Tag.FirstComposer;
                // Duration is stored in seconds: 150000 ms becomes 150.
                record.Duration = metaFile.Properties.Duration.TotalMilliseconds / 1000;
                // An empty tag title leaves any existing Title in place, so the path fallback
                // below can still apply.
                if (!string.IsNullOrEmpty(metaFile.Tag.Title))
                {
                    record.Title = metaFile.Tag.Title;
                }
                record.DiscCount = (int)metaFile.Tag.DiscCount;
                record.DiscNumber = (int)metaFile.Tag.Disc;
                record.Genre = metaFile.Tag.FirstGenre;
                record.Grouping = metaFile.Tag.Grouping;
                record.AlbumSort = metaFile.Tag.AlbumSort;
                // Each sort field falls back to its display value when the tag lacks one; for
                // example, an empty AlbumSort takes the Album just set.
                if (string.IsNullOrEmpty(record.AlbumSort))
                {
                    record.AlbumSort = record.Album;
                }
                record.ArtistSort = metaFile.Tag.FirstPerformerSort;
                if (string.IsNullOrEmpty(record.ArtistSort))
                {
                    record.ArtistSort = record.Artist;
                }
                record.AlbumArtistSort = metaFile.Tag.FirstAlbumArtistSort;
                if (string.IsNullOrEmpty(record.AlbumArtistSort))
                {
                    record.AlbumArtistSort = record.AlbumArtist;
                }
                record.ComposerSort = metaFile.Tag.FirstComposerSort;
                if (string.IsNullOrEmpty(record.ComposerSort))
                {
                    record.ComposerSort = record.Composer;
                }
                record.TitleSort = metaFile.Tag.TitleSort;
                if (string.IsNullOrEmpty(record.TitleSort))
                {
                    record.TitleSort = record.Title;
                }
                record.TrackCount = (int)metaFile.Tag.TrackCount;
                record.TrackNumber = (int)metaFile.Tag.Track;
                record.Year = (int)metaFile.Tag.Year;
                // MediaType is rebuilt from None. Unlike in ReadMediaInfo, audio and video are
                // exclusive here with audio preferred, so an audio-and-video file gets Music,
                // while Photo and APP are added independently.
                record.MediaType = ZALRELIN.Device.MediaType.None;
                if ((metaFile.Properties.MediaTypes & ZALRELIN.MetaTags.MediaTypes.Audio) == ZALRELIN.MetaTags.MediaTypes.Audio)
                {
                    record.MediaType |= ZALRELIN.Device.MediaType.Music;
                }
                else if ((metaFile.Properties.MediaTypes & ZALRELIN.MetaTags.MediaTypes.Video) == ZALRELIN.MetaTags.MediaTypes.Video)
                {
                    record.MediaType |= ZALRELIN.Device.MediaType.Video;
                }
                if ((metaFile.Properties.MediaTypes & ZALRELIN.MetaTags.MediaTypes.Photo) == ZALRELIN.MetaTags.MediaTypes.Photo)
                {
                    record.MediaType |= ZALRELIN.Device.MediaType.Photo;
                }
                if ((metaFile.Properties.MediaTypes & ZALRELIN.MetaTags.MediaTypes.Application) == ZALRELIN.MetaTags.MediaTypes.Application)
                {
                    record.MediaType |= ZALRELIN.Device.MediaType.APP;
                }
                // Feed URL and release and purchase dates come from the tag GetTag returns for the
                // file's TagTypes, and are left untouched when that tag is null.
                ZALRELIN.MetaTags.MetaTag tag = metaFile.GetTag(metaFile.TagTypes);
                if (tag != null)
                {
                    record.FeedURL = tag.FeedUrl;
                    record.ReleasedDate = tag.ReleaseDate;
                    record.PurchasedDate = tag.PurchaseDate;
                }
            }
            if (mediaInfo != null)
            {
                // Media-info results default an untyped record to Music and supply Duration only
                // when the meta file left it at 0.
                if (record.MediaType == ZALRELIN.Device.MediaType.None)
                {
                    record.MediaType = ZALRELIN.Device.MediaType.Music;
                }
                if (record.Duration == 0)
                {
                    record.Duration = mediaInfo.Length;
                }
                // An audio format overwrites the bitrate and sample rate taken from the meta file
                // and stores its FourCC as AudioFormat.
                ZJR audioFormat = mediaInfo.SL;
                if (audioFormat != null)
                {
                    record.Bitrate = ((TJR)audioFormat).Bitrate;
                    record.SampleRate = audioFormat.SampleRate;
                    record.AudioFormat = (int)((TJR)audioFormat).FourCC;
                }
                HJR videoFormat = mediaInfo.PL;
                // A video format sets Resolution and forces MediaType to Video alone, discarding
                // any Music, Photo or APP bits.
                if (videoFormat != null)
                {
                    record.Resolution = new Size(videoFormat.Width, videoFormat.Height);
                    record.MediaType = ZALRELIN.Device.MediaType.Video;
                }
            }
            // Title falls back to the file name without its extension. If Path rejects the path
            // with ArgumentException, the number of characters in KEN.I(path, '_') is removed from
            // the end of the path instead.
            if (string.IsNullOrEmpty(record.Title))
            {
                try
                {
                    record.Title = Path.GetFileNameWithoutExtension(path);
                }
                catch (ArgumentException)
                {
                    string ext = KEN.I(path, '_');
                    record.Title = path.Remove(path.Length - ext.Length, ext.Length);
                }
            }
        }
    }
    /// <summary>
    /// Holds a device connection, session, library and lazily created database. Most methods
    /// forward to the JAN session, and syncRoot serialises database creation while letting callers
    /// hold the same lock across several calls.
    /// </summary>
    class NSV
    {
        JVL connection;
        JAN session;
        LSV library;
        OOV database;
        object syncRoot;
        /// <summary>
        /// Calls session.I() and ignores its count; the result is always true.
        /// </summary>
        public bool I()
        {
            int deviceSessionCount = this.session.I();
            return true;
        }
        public void acl()
        {
            this.session.I();
        }
        /// <summary>
        /// Same as I(SyncCompletedHandler, object) with no handler and OAV.I as the state.
        /// </summary>
        public XJN acm()
        {
            return this.I(null, OAV.I);
        }
        public XJN I(ZALRELIN.Device.SyncCompletedHandler I, object Z)
        {
            return this.session.I(I, Z);
        }
        internal void I(YMN I)
        {
            this.session.I(I);
        }
        internal void Z(YMN I)
        {
            this.session.Z(I);
        }
        public XJN Z(ZALRELIN.Device.SyncCompletedHandler I, object Z)
        {
            return this.session.Z(I, Z);
        }
        /// <summary>
        /// When the session reports any RMV devices, this runs an OSV task over them with the
        /// connection and library. It returns what progress.BB reports for that task at full
        /// progress, and returns true when there are no devices. The task is disposed before
        /// returning.
        /// </summary>
        bool ConfirmDevices(YMN progress, object state)
        {
            RMV[] excludedDevices = this.session.I<RMV>();
            if (WYV.I(excludedDevices) > 0)
            {
                using (OSV task = new OSV(this.connection, excludedDevices, this.library, null, OAV.I))
                {
                    task.PL();
                    return progress.BB(task, 1.0);
                }
            }
            return true;
        }
        public XJN DL(ZALRELIN.Device.SyncCompletedHandler I, object Z)
        {
            return this.session.DL(I, Z);
        }
        /// <summary>
        /// Confirmation callback that accepts without checking anything.
        /// </summary>
        bool SkipConfirmation(YMN progress, object state)
        {
            return true;
        }
        /// <summary>
        /// Z and DL acquire and release syncRoot on the calling thread, so they must be paired on
        /// the same thread; Monitor.Exit without a matching Enter throws
        /// SynchronizationLockException. Because Monitor is reentrant, I(string) can still be
        /// called while this lock is held.
        /// </summary>
        public void Z()
        {
            System.Threading.Monitor.Enter(this.syncRoot);
        }
        public void DL()
        {
            System.Threading.Monitor.Exit(this.syncRoot);
        }
        /// <summary>
        /// Returns the cached database, creating a GSV on first use when the connection's I.I.Major
        /// is 5 or higher. Below that, JYV.I is returned and nothing is cached, so the check
        /// repeats on each call. Once the database exists, later calls return the same instance and
        /// ignore their string argument.
        /// </summary>
        public OOV I(string I)
        {
            lock (this.syncRoot)
            {
                if (this.database == null)
                {
                    if (this.connection.I.I.Major >= 5)
                    {
                        this.database = new GSV(this.connection, I);
                    }
                    else
                    {
                        return JYV.I;
                    }
                }
                return this.database;
            }
        }
        /// <summary>
        /// This library is also passed to each OSV task built in ConfirmDevices.
        /// </summary>
        public LSV Library
        {
            get
            {
                return this.library;
            }
            set
            {
                this.library = value;
            }
        }
        public JAN Session
        {
            get
            {
                return this.session;
            }
        }
    }
}

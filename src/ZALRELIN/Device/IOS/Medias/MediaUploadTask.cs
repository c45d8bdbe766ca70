/*
 * Uploads one media file to the device and describes it for the media database. OnWork first calls
 * LoadInfo, which parses the source at most once. It reads tags with StreamMetaFile, and a
 * VideoInfoTask queries a remote media-info service. Both feed the media record and choose
 * artwork. OnWork then copies the source through the AFC file service into a category-specific
 * upload directory. On success it records the new name and path on the media; on failure it
 * deletes what it wrote. AddBaseMedia turns the media into an insert_track dictionary.
 */
namespace ZALRELIN.Device.IOS.Medias
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.IO;
  using System.Runtime.InteropServices;
  using ZALRELIN.Common;
  using ZALRELIN.Device;
  using ZALRELIN.Device.IOS.Protocols;
  using ZALRELIN.Serialization;
  using Syromex.Multimedia.MetaTags;
  using Marshal = System.Runtime.InteropServices.Marshal;

  internal class MediaUploadTask : MediaTransactionTask
  {
    /// <summary>
    /// OnWork picks among these three by media category.
    /// </summary>
    internal const string MEDIA_UPLOAD_DIR = "Airlock/Media/";
    internal const string RINGONE_UPLOAD_DIR = "Airlock/Ringtone/";
    internal const string VOICEMEMO_UPLOAD_DIR = "Airlock/VoiceMemo/";
    internal const string RINGONE_UPLOAD_DIR_IOS13 = "iTunes_Control/Ringtones";
    /// <summary>
    /// mediaLoaded is set before parsing starts, so a parse that throws or is cancelled is not
    /// retried; mediaLoadOk is what LoadInfo reports.
    /// </summary>
    private bool mediaLoaded;
    private bool mediaLoadOk;

    public MediaUploadTask(object itemId, PlayableMedia media, AsyncTaskWorkCallback workCallback, IFileProvider sourceStream, SyncCompletedHandler completed, object userState, SyncItemCompletedHandler itemCompleted)
      : base(itemId, media, workCallback, sourceStream, completed, userState, itemCompleted, SyncItemAction.Add)
    {
    }

    protected override bool OnWork(object workUserState)
    {
      bool ok = false;
      if (this.device != null)
      {
        AFCFileService fileService = this.device.FileService;
        if(this.IsCancelled == false)
        {
          // Metadata is requested only when an earlier LoadInfo call has not already loaded the
          // media info.
          this.needMetadata = !this.mediaLoaded;
          if (LoadInfo() == true)
          {
            string dir;
            // Ringtone maps to the ringtone directory, VoiceMemo and Recording to the voice memo
            // directory, and every other category to the general media directory.
            switch (this.Media.Category)
            {
              case MediaCategoryType.Ringtone:
                dir = MediaUploadTask.RINGONE_UPLOAD_DIR;
                break;
              case MediaCategoryType.VoiceMemo:
              case MediaCategoryType.Recording:
                dir = MediaUploadTask.VOICEMEMO_UPLOAD_DIR;
                break;
              default:
                dir = MediaUploadTask.MEDIA_UPLOAD_DIR;
                break;
            }
            if (fileService.DirectoryExists(dir) == false)
              fileService.CreateDirectory(dir);
            // The bytes are written to destname, the upload directory plus the item id (for
            // example Airlock/Media/42). On success, the media's file name, extension and path are
            // taken from DestPath.
            string destname = UnixPath.Combine(dir, this.ItemId.ToString());
            this.DestPath = GenerateUniFilePath(fileService, Media);
            //Raise the speed of tranfer files, by set SequentialScan
            AFCFileInfo info = fileService.GetFileInfo(destname);
            using (Stream src = this.Source.OpenRead(FileOptions.SequentialScan))
            {
              using (Stream dest = info.Create(FileOptions.SequentialScan))
              {
                ok = this.CopyStream(src, dest);
              }
              // Timestamps are copied only when the source exposes them, and only after the
              // destination stream has been closed.
              IFileSystemInfoTime time = this.Source as IFileSystemInfoTime;
              if (time != null)
              {
                info.CreationTime = time.CreationTime;
                info.LastWriteTime = time.LastWriteTime;
              }
            }

            if (ok == true)
            {
              var media = Media;
              media.FileName = UnixPath.GetFileName(this.DestPath);
              media.Extension = UnixPath.GetExtensionWithoutDot(this.DestPath);
              media.Path = this.DestPath;
            }
            else
            {
              // On a failed copy, both the artwork file and the partly written destination file
              // are deleted.
              if (string.IsNullOrEmpty(artworkPath) == false)
                fileService.DeleteFile(artworkPath);
              fileService.DeleteFile(destname);
            }
          }
          else
          {
            ErrorText = "Invalid media file.";
          }
         
        }
      }
      // Runs even when the device is null, the task was cancelled or loading failed. The &= makes
      // a base failure fail the upload as well.
      ok &= base.OnWork(workUserState);
      return ok;
    }

    /// <summary>
    /// Only the first call parses. InitOperations runs only after a successful parse in that same
    /// call. If an exception escapes, it is logged and the call returns mediaLoadOk, which stays
    /// false if the exception came before it was set.
    /// </summary>
    public bool LoadInfo()
    {
      try
      {
        if (this.mediaLoaded == false && this.LoadMediaInfo() == true)
        {
          this.InitOperations();
        }
      }
      catch (Exception ex)
      {
        Loger.WriteLine("Media airTraff LoadInfo:", ex);
      }
      return this.mediaLoadOk;
    }

    /// <summary>
    /// For example, a Movie gets is_movie, remember_bookmark and exclude_from_shuffle. Categories
    /// not listed get no type flag.
    /// </summary>
    internal override NSDictionary AddBaseMedia(PlayableMedia media)
    {
      var record = new NSDictionary();
      var item = new NSDictionary();
      record.Add("item", item);
      record.Add("operation", "insert_track");
      record.Add("pid", media.SyncId);
      item.Add("date_created", media.AddedTime);
      item.Add("date_modified", media.ModifiedTime);
      if (string.IsNullOrEmpty(media.Title) == false)
        item.Add("title", media.Title);
      // A generated id is written back to the media so later records reuse it. A non-numeric id
      // fails TryParse and is sent as 0.
      if (string.IsNullOrEmpty(media.ArtworkId))
      {
        media.ArtworkId = GenerateArtWorkID().ToString();
      }
      long artworkId = 0;
      long.TryParse(media.ArtworkId, out artworkId);
      item.Add("artwork_cache_id", artworkId);
      switch (media.Category)
      {
        case MediaCategoryType.Music:
          item.Add("is_song", true);
          break;
        case MediaCategoryType.Movie:
          item.Add("is_movie", true);
          item.Add("remember_bookmark", true);
          item.Add("exclude_from_shuffle", true);
          break;
        case MediaCategoryType.Podcast:
          item.Add("is_podcast", true);
          break;
        case MediaCategoryType.AudioBook:
          item.Add("is_audio_book", true);
          break;
        case MediaCategoryType.iTunesU:
          item.Add("is_itunes_u", true);
          break;
        case MediaCategoryType.TVShow:
          item.Add("is_tv_show", true);
          break;
        case MediaCategoryType.MusicVideo:
          item.Add("is_music_video", true);
          break;
        case MediaCategoryType.HomeVideo:
          item.Add("is_home_video", true);
          item.Add("remember_bookmark", true);
          item.Add("exclude_from_shuffle", true);
          break;
        case MediaCategoryType.Ringtone:
          item.Add("is_ringtone", true);
          break;
        case MediaCategoryType.VoiceMemo:
        case MediaCategoryType.Recording:
          item.Add("is_voice_memo", true);
          break;
      }
      return record;
    }

    /// <summary>
    /// Logs the exception and returns null when the tag parser throws.
    /// </summary>
    private static AbstractMetaFile CreateTagFile(string fileName, Stream srcStream)
    {
      try
      {
        return Syromex.Multimedia.MetaTags.StreamMetaFile.Create(fileName, srcStream);
      }
      catch (Exception ex)
      {
        Loger.WriteLine("CreateTagFile Error: ", ex);
      }
      return null;
    }

    /// <summary>
    /// Runs the remote media-info query as its own AsyncTask so LoadMediaInfo can wait on it with a
    /// timeout. Results are read through MediaFileInfo and ArtWork, which stay null if the query
    /// fails.
    /// </summary>
    private class VideoInfoTask : AsyncTask
    {
      private Stream srcStream;
      private string fileName;
      private Syromex.Multimedia.IMediaFileInfo mediaFileInfo;
      private MediaType mediaType;
      private byte[] artwork;

      public VideoInfoTask(Stream srcStream, string fileName, MediaType mediaType, SyncCompletedHandler completed, object userstate)
        : base(completed, userstate)
      {
        this.srcStream = srcStream;
        this.fileName = fileName;
        this.mediaType = mediaType;
        this.mediaFileInfo = null;
        this.artwork = null;
      }

      protected override bool OnWork(object workUserState)
      {
        Syromex.COM.ComRegistrationConnectionType connectionType = default(Syromex.COM.ComRegistrationConnectionType);
        Syromex.Multimedia.MediaInfo.IRemoteMediaInfo server = null;
        try
        {
          server = Syromex.Multimedia.MediaInfo.RemoteMediaInfoHelper.CreateInstance();
          Syromex.COM.IComObjectRegistration registration = server as Syromex.COM.IComObjectRegistration;
          if (registration != null)
          {
            connectionType = registration.ConnectionType;
          }
          StreamProvider provider = new StreamProvider(srcStream, fileName, false);
          Syromex.Multimedia.IMediaFileInfo temp = server.GetMediaInfo(fileName, provider, Syromex.Multimedia.FILE_TYPE.AUTOMATIC, Syromex.Multimedia.DEC_MODEL.AUTOMATIC);
          if (temp != null)
          {
            // COM or remoting proxies are copied into a local MediaFileInfo and then released.
            // Plain objects are kept as they are.
            if (Marshal.IsComObject(temp) || Syromex.Remoting.RemotingHelper.IsRemotingObject(temp))
            {
              mediaFileInfo = new Syromex.Multimedia.MediaFileInfo(temp);
              Syromex.COM.COMHelper.DisposeComObject(temp);
            }
            else
            {
              mediaFileInfo = temp;
            }
          }
          if (base.IsCancelled == true)
          {
            return false;
          }
          if (mediaFileInfo != null)
          {
            // The thumbnail is tried only when the type is exactly Video or exactly Music|Video; a
            // type with HomeVideo or TVShow bits added fails this test. It is requested at 480 by
            // 320 and stored as JPEG bytes.
            if (mediaType == MediaType.Video || mediaType == (MediaType.Music | MediaType.Video))
            {
              provider = new StreamProvider(srcStream, fileName, false);
              double time = 0;
              Syromex.Multimedia.IMarshalBitmapData bitmapObj = server.GetThumbnail(fileName, provider, 480, 320, Syromex.Multimedia.DEC_MODEL.AUTOMATIC, ref time);
              if (bitmapObj != null)
              {
                using (Bitmap bitmap = Syromex.Multimedia.MarshalBitmapData.ToBitmap(bitmapObj))
                {
                  this.artwork = bitmap.GetImageData(ImageFormat.Jpeg);
                }
                Syromex.COM.COMHelper.DisposeComObject(bitmapObj);
              }
            }
          }
        }
        catch (Exception ex)
        {
          Loger.Write("Get MediaInfo Error", ex);
        }
        finally
        {
          if (server != null)
          {
            // A default connection type or a non-COM server goes through DisposeComObject;
            // otherwise the runtime callable wrapper is fully released.
            if (connectionType == default(Syromex.COM.ComRegistrationConnectionType) || !Marshal.IsComObject(server))
              Syromex.COM.COMHelper.DisposeComObject(server);
            else
              Marshal.FinalReleaseComObject(server);
          }
        }
        // Errors above are caught, so the result here does not reflect whether any info was found.
        return base.OnWork(workUserState);
      }

      public Syromex.Multimedia.IMediaFileInfo MediaFileInfo
      {
        get { return this.mediaFileInfo; }
      }

      public byte[] ArtWork
      {
        get { return this.artwork; }
      }
    }

    private bool LoadMediaInfo()
    {
      PlayableMedia media = this.Media;
      // Parses only once and only when the item exists; otherwise it returns mediaLoadOk
      // unchanged, which is false on a first call.
      if (this.mediaLoaded == false && media.ItemExists)
      {
        base.OnStepChanging("LoadInfo", null);
        this.mediaLoaded = true;
        PlayableMedia.MediaRecord record = media.Record;
        string name = media.FileName;
        Loger.Trace(string.Format("AirTraffic load {0} {1} media info", media.Title, name));
        // Buffering the whole file lets the tag parser and the VideoInfoTask both read the same
        // stream.
        using (var buffered = FullBufferedStream.Buffered(this.Source.OpenRead(FileOptions.RandomAccess)))
        {
          long startPosition = buffered.Position;
          AbstractMetaFile tagFile = null;
          try
          {
            tagFile = Syromex.Multimedia.MetaTags.StreamMetaFile.Create(name, buffered);
          }
          catch (Exception ex)
          {
            Loger.Write(ex);
          }
          if (base.IsCancelled == true)
          {
            return false;
          }

          if (tagFile != null)
          {
            // These flags are ORed into the media type that the VideoInfoTask receives. For
            // example, a tag file with Audio and Video yields Music|Video, so a thumbnail is
            // attempted.
            if ((tagFile.Properties.MediaTypes & Syromex.Multimedia.MetaTags.MediaTypes.Audio) == Syromex.Multimedia.MetaTags.MediaTypes.Audio)
            {
              media.MediaType |= MediaType.Music;
            }
            if ((tagFile.Properties.MediaTypes & Syromex.Multimedia.MetaTags.MediaTypes.Video) == Syromex.Multimedia.MetaTags.MediaTypes.Video)
            {
              media.MediaType |= MediaType.Video;
            }
            if ((tagFile.Properties.MediaTypes & Syromex.Multimedia.MetaTags.MediaTypes.Movie) == Syromex.Multimedia.MetaTags.MediaTypes.Movie)
            {
              media.MediaType |= MediaType.HomeVideo;
            }
            if ((tagFile.Properties.MediaTypes & Syromex.Multimedia.MetaTags.MediaTypes.TVShow) == Syromex.Multimedia.MetaTags.MediaTypes.TVShow)
            {
              media.MediaType |= MediaType.TVShow;
            }
          }

          Syromex.Multimedia.IMediaFileInfo mediaFileInfo = null;
          byte[] artwork = null;
          try
          {
            //Fill the media information.
            VideoInfoTask fileInfoTask = new VideoInfoTask(buffered, name, media.MediaType, null, null);
            fileInfoTask.Start();
            // Waits up to 10000 ms. After a timeout, whatever the task's properties hold at that
            // moment is used, possibly null.
            fileInfoTask.WaitDone(10000);
            mediaFileInfo = fileInfoTask.MediaFileInfo;
            artwork = fileInfoTask.ArtWork;
            if (base.IsCancelled == true)
            {
              return false;
            }
            // Either parser is enough. File size and times come from the source first; FillMedia
            // then runs, and FileSize is overwritten with the buffered length.
            if (tagFile != null || mediaFileInfo != null)
            {
              var srcInfo = this.Source as IFileInfo;
              if (srcInfo != null)
              {
                record.FileSize = srcInfo.Length;
                record.AddedTime = srcInfo.CreationTime;
                record.ModifiedTime = srcInfo.LastWriteTime;
              }
              FillMedia(record, name, tagFile, mediaFileInfo);
              record.FileSize = buffered.Length;
              // A thumbnail from the video stream takes priority; the embedded tag picture is used
              // only when there is none.
              if (artwork == null)
              {
                try
                {
                  artwork = GetArtwork(tagFile, name);

                }
                catch (Exception ex)
                {
                  Loger.Write("Get ArtWork Error", ex);
                }
              }
              this.artwork = artwork;
              this.mediaLoadOk = true;
              return true;

            }
            else
            {
              // When neither parser recognised the file, the title comes from the file name, a
              // fixed duration is set and loading still counts as successful.
              media.Title = UnixPath.GetFileNameWithoutExtension(name);
              media.Duration = 180000;
              mediaLoadOk = true;
              record = null;
            }
          }
          finally
          {
            // This also runs on the early cancel returns, so the LoadInfo step is always closed.
            // On those paths it is reported as Failed, because mediaLoadOk is still false there.
            if (tagFile != null)
              tagFile.Dispose();
            base.OnStepChanged("LoadInfo", null, mediaLoadOk == true ? TaskCompletedStatus.Successful : TaskCompletedStatus.Failed);
            Loger.Trace(string.Format("AirTraffic Load media info {0}", this.mediaLoaded.ToStatusString()));
          }
        }
      }

      return this.mediaLoadOk;
    }


    /// <summary>
    /// Only the first embedded picture is used; missing or empty picture data gives null.
    /// </summary>
    private byte[] GetArtwork(AbstractMetaFile tagFile, string name)
    {
      byte[] data = null;
      if (tagFile != null)
      {
        if (tagFile.Tag.Pictures.Length > 0)
        {
          byte[] imgData = tagFile.Tag.Pictures[0].Data.Data;
          if (imgData != null && imgData.Length > 0)
            data = imgData;
        }
      }
      return data;
    }
    /// <summary>
    /// Fills the record from the tag file first; values from media info then override bitrate,
    /// sample rate and duration. Each sort field falls back to its unsorted value. The tag title is
    /// used only when it is non-empty and CheckReplacementChar returns true.
    /// </summary>
    private void FillMedia(PlayableMedia.MediaRecord media, string name, AbstractMetaFile tagFile, Syromex.Multimedia.IMediaFileInfo mediaFileInfo)
    {
      if (tagFile != null)
      {
        media.Bitrate = tagFile.Properties.AudioBitrate;
        media.SampleRate = tagFile.Properties.AudioSampleRate;
        media.Album = tagFile.Tag.Album;
        media.AlbumArtist = tagFile.Tag.FirstAlbumArtist;
        if (string.IsNullOrEmpty(media.AlbumArtist))
        {
          media.AlbumArtist = tagFile.Tag.FirstPerformer;
        }
        media.Artist = tagFile.Tag.FirstPerformer;
        media.Copyright = tagFile.Tag.Copyright;
        media.Comment = tagFile.Tag.Comment;
        media.Composer = tagFile.Tag.FirstComposer;
        // Stored in seconds: a 3 min 30 s track gives 210000 ms / 1000 = 210.
        media.Duration = tagFile.Properties.Duration.TotalMilliseconds / 1000d;
        media.Grouping = tagFile.Tag.Grouping;
        media.Genre = tagFile.Tag.FirstGenre;
        if(string.IsNullOrEmpty(tagFile.Tag.Title) == false &&
          tagFile.Tag.Title.CheckReplacementChar())
        {
          media.Title = tagFile.Tag.Title;
        }
        media.DiscCount = (int)tagFile.Tag.DiscCount;
        media.DiscNumber = (int)tagFile.Tag.Disc;
        media.AlbumSort = tagFile.Tag.AlbumSort;
        if (string.IsNullOrEmpty(media.AlbumSort))
          media.AlbumSort = media.Album;
        media.ArtistSort = tagFile.Tag.FirstPerformerSort;
        if (string.IsNullOrEmpty(media.ArtistSort))
          media.ArtistSort = media.Artist;
        media.AlbumArtistSort = tagFile.Tag.FirstAlbumArtistSort;
        if (string.IsNullOrEmpty(media.AlbumArtistSort))
          media.AlbumArtistSort = media.AlbumArtist;
        media.ComposerSort = tagFile.Tag.FirstComposerSort;
        if (string.IsNullOrEmpty(media.ComposerSort))
          media.ComposerSort = media.Composer;
        media.TitleSort = tagFile.Tag.TitleSort;
        if (string.IsNullOrEmpty(media.TitleSort))
          media.TitleSort = media.Title;
        media.TrackCount = (int)tagFile.Tag.TrackCount;
        media.TrackNumber = (int)tagFile.Tag.Track;
        media.Year = (int)tagFile.Tag.Year;
        // The record's type is rebuilt from scratch here. Audio wins over Video through the
        // else-if, unlike LoadMediaInfo, which sets both.
        media.MediaType = MediaType.Unknown;
        if ((tagFile.Properties.MediaTypes & Syromex.Multimedia.MetaTags.MediaTypes.Audio) == Syromex.Multimedia.MetaTags.MediaTypes.Audio)
          media.MediaType |= MediaType.Music;
        else if ((tagFile.Properties.MediaTypes & Syromex.Multimedia.MetaTags.MediaTypes.Video) == Syromex.Multimedia.MetaTags.MediaTypes.Video)
          media.MediaType |= MediaType.Video;
        if ((tagFile.Properties.MediaTypes & Syromex.Multimedia.MetaTags.MediaTypes.Movie) == Syromex.Multimedia.MetaTags.MediaTypes.Movie)
          media.MediaType |= MediaType.HomeVideo;
        if ((tagFile.Properties.MediaTypes & Syromex.Multimedia.MetaTags.MediaTypes.TVShow) == Syromex.Multimedia.MetaTags.MediaTypes.TVShow)
          media.MediaType |= MediaType.TVShow;
        Syromex.Multimedia.MetaTags.MetaTag tag = tagFile.GetTag(tagFile.TagTypes);
        if (tag != null)
        {
          media.FeedURL = tag.FeedUrl;
          media.ReleasedDate = tag.ReleaseDate;
          media.PurchasedDate = tag.PurchaseDate;
        }
      }
      if (mediaFileInfo != null)
      {
        // A file that only media info could read defaults to Music. A default video stream then
        // replaces the whole type with Video.
        if(media.MediaType == MediaType.Unknown)
          media.MediaType = MediaType.Music;
        // The media-info length replaces the tag duration only when it is positive.
        if (mediaFileInfo.Length > 0)
          media.Duration = mediaFileInfo.Length;
        var mediaTrackInfo = mediaFileInfo.DefaultAudioStream;
        if (mediaTrackInfo != null)
        {
          media.Bitrate = mediaTrackInfo.Bitrate;
          media.SampleRate = mediaTrackInfo.SampleRate;
          media.AudioFormat = (int)mediaTrackInfo.FourCC;
        }
        Syromex.Multimedia.IMediaVideoInfo mediaVideoInfo = mediaFileInfo.DefaultVideoStream;
        if (mediaVideoInfo != null)
        {
          media.Resolution = new Size(mediaVideoInfo.Width, mediaVideoInfo.Height);
          media.MediaType = MediaType.Video;
        }
      }

      // Falls back to the file name without extension. When that throws ArgumentException, the
      // title is built from the name after invalid-character replacement.
      if (string.IsNullOrEmpty(media.Title))
      {
        try
        {
          media.Title = UnixPath.GetFileNameWithoutExtension(name);
        }
        catch (ArgumentException)
        {
          string invalidChars = PathUtils.ReplaceFileNameInvalidChars(name, '_');
          media.Title = name.Remove(name.Length - invalidChars.Length, invalidChars.Length);
        }
      }
    }
  }
}

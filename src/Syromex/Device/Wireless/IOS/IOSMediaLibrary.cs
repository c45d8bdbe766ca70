/*
 * Reads a media file from the device's remote storage, extracts its tags, stream details and
 * artwork, and copies the file to a temporary device path during an update. UpDateMediaFile drives
 * this by calling LoadMedia, which runs HasMedia at most once per instance, and then streams the
 * remote file to a temp file named after the item Id. HasMedia buffers the whole file in memory
 * and reads tags through FileCreate. It probes stream data and a video thumbnail through a
 * media-info provider, then fills the item's record through ParseMediaInfo and GetArtWork.
 * MediaInfo separately turns a record into a JSON description.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using Syromex.Multimedia.MetaTags;
using Syromex.Multimedia.MediaInfo;
using Syromex.Logging;
using Syromex.Utilities;
using Syromex.Multimedia;
using Syromex.ManagerCore;
using Syromex.Configuration;
namespace Syromex.Device.Wireless.IOS
{
  class IOSMediaLibrary : IosMediaLibrary
  {
    internal const string mMusic = @"Airlock/Media/";
    /// <summary>
    /// Set as soon as HasMedia starts, so extraction is tried only once even if it fails or is
    /// canceled; later LoadMedia calls just return m_bMediaLoaded.
    /// </summary>
    private bool m_bUsed;
    /// <summary>
    /// Becomes true only when HasMedia reaches the end of filling the record.
    /// </summary>
    private bool m_bMediaLoaded;
    public IOSMediaLibrary(object Owner, MediaItem Item, IMediaLibrary MediaLibrary, DeviceAccess AccessStation, ProgressCallback Callback, object UserState)
      : base(Owner, Item, MediaLibrary, AccessStation, Callback, UserState, null, TransferMode.ToDevice)
    { }

    protected override bool UpDateMediaFile(object UserState)
    {
      bool bResult = false;
      if (m_Station != null)
      {
        IWebConnection webCon = m_Station.Connection;
        if (!Canceled)
        {
          // Evaluated before LoadMedia sets m_bUsed, so it is true only on the first attempt to
          // load metadata.
          mbTitleProtectFlag = !m_bUsed;
          if (LoadMedia())
          {
            // The directory must exist before the temp file inside it can be opened.
            if (!webCon.IsDirExist(m_DeviceTempPathName))
            {
              webCon.CreateDirectory(m_DeviceTempPathName);
            }

            // The item Id is appended directly to m_DeviceTempPathName, so that path has to supply
            // any trailing separator.
            string strTemp = StringHelper.Concat(m_DeviceTempPathName, this.Id.ToString());
            this.RemoteFile = GetRemoteFile(webCon, this.Item.FileName);
            // Both streams are closed before the result is checked, so the deletes below act on
            // files that are no longer open.
            using (Stream streamTemp = this.RemoteFile.Open(System.IO.FileOptions.SequentialScan))
            using (Stream streamDev = webCon.Open(strTemp))
            {
              bResult = Save(streamTemp, streamDev);
            }
            if (bResult)
            {
              this.Item.MediaFile = this.RemoteFile;
            }
            else
            {
              if (!String.IsNullOrEmpty(m_DeviceTempPathName))
              {
                webCon.Delete(m_DeviceTempPathName);
              }
              webCon.Delete(strTemp);
            }
          }
          else
          {
            m_MsgId = IOSMessageParser.Done_KMsg_MediaFile_Empty;
          }
        }
      }
      // When there is no station, the item was canceled or nothing loaded, bResult stays false but
      // the base update still runs; with &= the result is true only if the copy and the base
      // update both succeed.
      bResult &= base.UpDateMediaFile(UserState);
      return bResult;
    }
    #region Load media
    /// <summary>
    /// Any exception from HasMedia is logged and swallowed, leaving m_bMediaLoaded false unless an
    /// earlier call already set it.
    /// </summary>
    public bool LoadMedia()
    {
      try
      {
        if (!m_bUsed)
        {
          if (HasMedia())
          {
            OnMediaLoaded();
          }
        }
      }
      catch (System.Exception ex)
      {
        Logger.Error("Load media :", ex);
      }
      return m_bMediaLoaded;
    }
    /// <summary>
    /// Builds an object with "src", "watcher" and an "info" child holding loader info, media,
    /// optional album name, a numeric id and category flags. A missing MediaId is replaced by the
    /// default and written back to the record; a non-numeric id becomes 0 through TryParse.
    /// Features and tvShows set the same three flags, and categories not listed add none.
    /// </summary>
    internal JsonObject MediaInfo(MediaItem pRecord)
    {
      JsonObject result = new JsonObject();
      JsonObject info = new JsonObject();
      result.Add("info", info);
      result.SetString("src", "phone/phone_injected.html");
      result.Add("watcher", pRecord.Watcher);
      info.Add("ldrInfo", pRecord.LoaderInfo);
      info.Add("media", pRecord.Media);
      if (!string.IsNullOrEmpty(pRecord.AlbumName))
      {
        info.SetString("albumName", pRecord.AlbumName);
      }
      if (string.IsNullOrEmpty(pRecord.MediaId))
      {
        pRecord.MediaId = this.MediaIdDefault().ToString();
      }
      long id = 0L;
      long.TryParse(pRecord.MediaId, out id);
      info.Add("id", id);
      switch (pRecord.Category)
      {
        case MediaCategoryType.audiobooks:
          info.Add("audiobook", true);
          break;
        case MediaCategoryType.features:
          info.Add("isMovie", true);
          info.Add("isTvshow", true);
          info.Add("isHomevideo", true);
          break;
        case MediaCategoryType.movies:
          info.Add("isMovie", true);
          break;
        case MediaCategoryType.music:
          info.Add("disco", true);
          break;
        case MediaCategoryType.photos:
          info.Add("isPhoto", true);
          break;
        case MediaCategoryType.playlists:
          info.Add("playlist", true);
          break;
        case MediaCategoryType.podcasts:
          info.Add("podcast", true);
          break;
        case MediaCategoryType.tvShows:
          info.Add("isMovie", true);
          info.Add("isTvshow", true);
          info.Add("isHomevideo", true);
          break;
      }
      return result;
    }
    /// <summary>
    /// Tag-parsing failures are logged and turned into the shared empty meta file instead of an
    /// exception.
    /// </summary>
    private static AbstractMetaFile FileCreate(string key, Stream value)
    {
      IosMediaLibrary.FileAbstraction fileAbstraction = new IosMediaLibrary.FileAbstraction(key, value);
      try
      {
        return AbstractMetaFile.Create(fileAbstraction);
      }
      catch (System.Exception ex)
      {
        Logger.Error("Create file from metadata", ex);
        return EmptyMetaFile.Value;
      }
    }
    private bool HasMedia()
    {
      if (!m_bUsed)
      {
        m_bUsed = true;
        MediaItem item = this.Item;
        MediaItem.MediaRecord mediaRecord = item.Record;
        string fileName = item.FileName;
        // The remote file is copied into memory so it can be rewound between tag reading,
        // media-info probing and thumbnail extraction; each stage resets to the saved start
        // position.
        using (Stream mediaStream = StreamHelper.ToMemoryStream(this.RemoteFile.Open(FileOptions.RandomAccess)))
        {
          long position = mediaStream.Position;
          AbstractMetaFile abstractMetaFile = IOSMediaLibrary.FileCreate(fileName, mediaStream);
          if (Canceled)
          {
            return false;
          }
          if (abstractMetaFile != null)
          {
            // These flags are ORed onto whatever MediaType the item already had.
            if ((abstractMetaFile.Properties.MediaTypes & MediaTypes.Video) == MediaTypes.Video)
            {
              item.MediaType |= MediaType.Video;
            }
            if ((abstractMetaFile.Properties.MediaTypes & MediaTypes.Audio) == MediaTypes.Audio)
            {
              item.MediaType |= MediaType.Music;
            }
            if ((abstractMetaFile.Properties.MediaTypes & MediaTypes.Photo) == MediaTypes.Photo)
            {
              item.MediaType |= MediaType.Photo;
            }
            if ((abstractMetaFile.Properties.MediaTypes & MediaTypes.Text) == MediaTypes.Text)
            {
              item.MediaType |= MediaType.Text;
            }
          }
          MediaInfoData mediaInfoData = EmptyMediaInfo.Value;
          byte[] artwork = ByteArrays.Empty;
          try
          {
            mediaStream.Position = position;
            IRemoteMediaInfo remoteMediaInfo = EmptyMediaInfoProvider.Value;
            try
            {
              remoteMediaInfo = MediaInfoFactory.Create();
              MediaStreamSource source = new MediaStreamSource(mediaStream, fileName, false);
              MediaInfoData info = remoteMediaInfo.GetMediaInfo(fileName, source, MediaInfoFeatures.None, MediaInfoOptions.Auto);
              if (info != null)
              {
                // Values are copied into a snapshot so the provider's info object can be released
                // right away.
                mediaInfoData = new MediaInfoSnapshot(info);
                if (mediaInfoData.StreamVideoData != null)
                {
                  // Any video stream replaces the item's type with Video alone, dropping flags
                  // added above.
                  item.MediaType = MediaType.Video;
                }
                ComHelper.Release(info);
              }
              if (Canceled)
              {
                return false;
              }
              mediaStream.Position = position;
              // A 480x320 thumbnail is requested only when the type is exactly Video or
              // Music|Video; a type such as Video|Photo gets none.
              if (item.MediaType == MediaType.Video || item.MediaType == (MediaType.Music | MediaType.Video))
              {
                double usedTime = 0.0;
                ThumbnailData thumbnail = remoteMediaInfo.GetThumbnail(fileName, source, 480, 320, MediaInfoOptions.Auto, ref usedTime);
                if (thumbnail != null)
                {
                  using (Image picture = ThumbnailHelper.GetPicture(thumbnail))
                  {
                    artwork = ImageHelper.ImageToBytes(picture, ImageFormat.Jpeg);
                  }
                  ComHelper.Release(thumbnail);
                }
              }
            }
            catch (System.Exception ex)
            {
              Logger.Warning("Could not obtain media info", ex);
            }
            finally
            {
              // Runs on every path: rewinds the stream and releases the provider, fully releasing
              // it when it is a COM wrapper.
              mediaStream.Position = position;
              if (remoteMediaInfo != null)
              {
                if (Marshal.IsComObject(remoteMediaInfo))
                {
                  Marshal.FinalReleaseComObject(remoteMediaInfo);
                }
                else
                {
                  ComHelper.Release(remoteMediaInfo);
                }
              }
            }
            if (Canceled)
            {
              return false;
            }
            if (abstractMetaFile != null || mediaInfoData != null)
            {
              // File size and times come from the device's file details first; the size is then
              // overwritten with the buffered stream length after parsing.
              FileDetail fileDetail = AppleCommon.GetFileDetail(this.RemoteFile);
              if (fileDetail != null)
              {
                mediaRecord.FileSize = fileDetail.nFileSize;
                mediaRecord.AddedTime = fileDetail.CreateTime;
                mediaRecord.ModifiedTime = fileDetail.nModifyTime;
              }
              this.ParseMediaInfo(mediaRecord, fileName, abstractMetaFile, mediaInfoData);
              mediaRecord.FileSize = mediaStream.Length;
              // Embedded tag artwork is used only when no thumbnail was made; if reading it
              // throws, the warning is logged and the empty array is kept.
              if (artwork == null || artwork.Length == 0)
              {
                try
                {
                  artwork = this.GetArtWork(abstractMetaFile, fileName);
                }
                catch (System.Exception ex)
                {
                  Logger.Warning("Performing GetArtwork", ex);
                }
              }
              m_Artwork = artwork;
              m_bMediaLoaded = true;
              return true;
            }
          }
          finally
          {
            // Disposes the tag file on every exit from this block, including the cancellation
            // returns.
            if (abstractMetaFile != null)
            {
              abstractMetaFile.Dispose();
            }
          }
        }
      }
      // Reached when extraction was already attempted or neither data source was present,
      // returning the stored load flag.
      return m_bMediaLoaded;
    }
    #endregion
    #region MediaInfo
    /// <summary>
    /// Returns the first embedded picture's bytes, or an empty array when there is no meta file, no
    /// picture, or only null or zero-length data.
    /// </summary>
    private byte[] GetArtWork(AbstractMetaFile metaFile, string fileName)
    {
      byte[] array = ByteArrays.Empty;
      if (metaFile != null)
      {
        if (PictureArrays.GetLength(metaFile.Tag.Pictures) > 0)
        {
          IPicture picture = metaFile.Tag.Pictures[0];
          byte[] data = picture.Data.Data;
          if (data != null)
          {
            if (ByteArrayHelper.GetByteLength(data) > 0)
            {
              array = data;
            }
          }
        }
      }
      return array;
    }

    /// <summary>
    /// Fills the record from tags first, then lets stream data supply defaults and override
    /// bitrate, sample rate, format and type, and finally derives a title from the file name if
    /// none was found.
    /// </summary>
    private void ParseMediaInfo(MediaItem.MediaRecord record, string fileName, AbstractMetaFile metaFile, MediaInfoData info)
    {
      if (metaFile != null)
      {
        record.Bitrate = metaFile.Properties.AudioBitrate;
        record.SampleRate = metaFile.Properties.AudioSampleRate;
        record.Album = metaFile.Tag.Album;
        record.AlbumArtist = metaFile.Tag.FirstAlbumArtist;
        // Album artist falls back to the first performer when the tag has none.
        if (string.IsNullOrEmpty(record.AlbumArtist))
        {
          record.AlbumArtist = metaFile.Tag.FirstPerformer;
        }
        record.Artist = metaFile.Tag.FirstPerformer;
        record.Copyright = metaFile.Tag.Copyright;
        record.Comment = metaFile.Tag.Comment;
        record.Composer = metaFile.Tag.FirstComposer;
        // Stored in seconds, e.g. 245500 ms becomes 245.5.
        record.Duration = metaFile.Properties.Duration.TotalMilliseconds / 1000.0;
        if (!string.IsNullOrEmpty(metaFile.Tag.Title))
        {
          record.Title = metaFile.Tag.Title;
        }
        record.DiscCount = (int)metaFile.Tag.DiscCount;
        record.DiscNumber = (int)metaFile.Tag.Disc;
        record.Genre = metaFile.Tag.FirstGenre;
        record.Grouping = metaFile.Tag.Grouping;
        record.AlbumSort = metaFile.Tag.AlbumSort;
        // Each sort field falls back to its display value when the tag has no sort form.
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
        record.MediaType = MediaType.None;
        // The else-if means a file flagged both audio and video is typed Music here; a video
        // stream found below turns it into Video.
        if ((metaFile.Properties.MediaTypes & MediaTypes.Audio) == MediaTypes.Audio)
        {
          record.MediaType |= MediaType.Music;
        }
        else if ((metaFile.Properties.MediaTypes & MediaTypes.Video) == MediaTypes.Video)
        {
          record.MediaType |= MediaType.Video;
        }
        if ((metaFile.Properties.MediaTypes & MediaTypes.Photo) == MediaTypes.Photo)
        {
          record.MediaType |= MediaType.Photo;
        }
        if ((metaFile.Properties.MediaTypes & MediaTypes.Text) == MediaTypes.Text)
        {
          record.MediaType |= MediaType.Text;
        }
        // An Apple tag is preferred over ID3v2 as the source of feed URL and release and purchase
        // dates.
        Syromex.Multimedia.MetaTags.MetaTag tag = metaFile.GetTag(TagTypes.Apple);
        if (tag == null)
        {
          tag = metaFile.GetTag(TagTypes.Id3v2);
        }
        if (tag != null)
        {
          record.FeedURL = tag.FeedUrl;
          record.ReleasedDate = tag.ReleaseDate;
          record.PurchasedDate = tag.PurchaseDate;
        }
      }
      if (info != null)
      {
        // With stream data present but no type from tags, the item defaults to Music.
        if (record.MediaType == MediaType.None)
        {
          record.MediaType = MediaType.Music;
        }
        // The stream length is used only when the tags gave a zero duration.
        if (record.Duration == 0.0)
        {
          record.Duration = (double)info.Length;
        }
        AudioStreamData streamAudioData = info.StreamAudioData;
        if (streamAudioData != null)
        {
          record.Bitrate = streamAudioData.Bitrate;
          record.SampleRate = streamAudioData.SampleRate;
          record.AudioFormat = (int)streamAudioData.FourCC;
        }
        VideoStreamData streamVideoData = info.StreamVideoData;
        if (streamVideoData != null)
        {
          // A video stream sets the resolution and forces the type to Video, replacing any Music,
          // Photo or Text flags.
          record.Resolution = new Size((int)streamVideoData.Width, (int)streamVideoData.Height);
          record.MediaType = MediaType.Video;
        }
      }
      if (string.IsNullOrEmpty(record.Title))
      {
        try
        {
          // Example: "track01.mp3" gives the title "track01". If the name makes
          // GetFileNameWithoutExtension throw ArgumentException, the text that
          // StringHelper.GetWordAfter returns for '_' is cut from the end of the name instead.
          record.Title = Path.GetFileNameWithoutExtension(fileName);
        }
        catch (ArgumentException)
        {
          string text = StringHelper.GetWordAfter(fileName, '_');
          record.Title = fileName.Remove(fileName.Length - text.Length, text.Length);
        }
      }
    }
    #endregion
  }
}

/*
 * Represents one media file on an iOS device, whose data lives in a nested ItemInfo record that
 * most properties read and write directly. An item is built either as a new entry, taking its
 * index and remote path from the owning database and carrying the New flag, or by wrapping an
 * existing record, in which case the file size is looked up over AFC if it is unknown. Sync
 * requests pick an operation from ChangeState and the New and Registering flags, then queue a
 * procedure on the database. Completion handlers clear flags again. File access goes through the
 * device's file storage or AFC file manager, and a cached local copy is preferred when one exists.
 */
using ZALRELIN = WUL.Multimedia;

using System;
using System.IO;

namespace IOSDevice
{
  internal class IosMedia : MediaItemBase<IosMedia.ItemInfo>, IMediaItem, IDeviceMediaItem, ISyncItem, IFileTransferItem, IIconItem, ITagItem, IFileNameItem, IMediaFileItem, ISyncTarget, IPathItem, IOwnedItem, IThumbnailItem, ILocationItem
  {
    /// <summary>
    /// Owning media db. Database, sync queuing, registration and the file-size lookup all go
    /// through its MediaDb, so it must be set before UpdateFileSize runs.
    /// </summary>
    private IosMediaDb _mediaDb;
    /// <summary>
    /// Set only by the CreationTimeUtc setter. Writing CreationTimeValue changes the time without
    /// setting this flag.
    /// </summary>
    internal bool _creationTimeChanged;
    internal bool _fileTimeChanged;
    /// <summary>
    /// While empty, RelativeDownloadFilePath falls back to the record's RemoteFilePath.
    /// SetInfo(ItemInfo) resets it to empty.
    /// </summary>
    internal string _relativeDownloadFilePath;
    /// <summary>
    /// When non-empty and present in FileStorage, OpenStream reads this path instead of
    /// DeviceFilePath.
    /// </summary>
    internal string _cachedFilePath;
    /// <summary>
    /// Set by SetInfo(object) after it copies another item's fields.
    /// </summary>
    internal bool _needSave;

    #region Constructors
    /// <summary>
    /// Creates an entry that is not yet on the device. The New flag is set before Initialize, which
    /// never touches Flags, so it survives until ClearPendingFlags or AcceptChanges handles it.
    /// </summary>
    public IosMedia(IosMediaDb mediaDb, string localFilePath, ZALRELIN.Device.MediaType mediaType, DateTime creationTime, DateTime fileTime)
    {
      _mediaDb = mediaDb;
      _itemInfo.Flags = MediaItemFlags.New;

      int index = mediaDb.MediaDb.CreateIndex();
      string remoteFilePath = mediaDb.MediaDb.CreateRemoteFilePath();

      _itemInfo.Initialize(index, remoteFilePath, localFilePath, mediaType, creationTime, fileTime);
    }

    /// <summary>
    /// _mediaDb is assigned before UpdateFileSize because that method reaches the device through
    /// it.
    /// </summary>
    public IosMedia(IosMediaDb mediaDb, ItemInfo info) : base(info)
    {
      _mediaDb = mediaDb;

      UpdateFileSize();
    }

    /// <summary>
    /// Replaces the record and clears both derived paths, so paths from the previous record are not
    /// reused. The size is then refreshed from the device if the new record's size is negative.
    /// </summary>
    internal void SetInfo(ItemInfo info)
    {
      _relativeDownloadFilePath = string.Empty;
      _cachedFilePath           = string.Empty;
      _itemInfo                 = info;
      UpdateFileSize();
    }
    #endregion

    #region MediaDb
    /// <summary>
    /// Copies metadata from another item. An obj that is not an IMediaItem is ignored. An item
    /// lacking any of the cast interfaces throws InvalidCastException partway through. The two time
    /// properties go through their setters, so both time-changed flags are also set.
    /// </summary>
    public void SetInfo(object obj)
    {
      IMediaItem item = obj as IMediaItem;

      if (item != null)
      {
        Title = ((IMediaFileItem)item).Title;
        FileName = ((IFileNameItem)item).FileName;
        FileSize = ((IMediaFileItem)item).FileSize;
        MediaType = ((IMediaFileItem)item).MediaType;
        Production = ((IFileNameItem)item).Production;
        CreationTimeUtc = ((IMediaFileItem)item).CreationTimeUtc;
        FileModificationTimeUtc = ((IMediaFileItem)item).FileModificationTimeUtc;
        IconSize = ((IIconItem)item).IconSize;
        Latitude = item.Latitude;
        Longitude = item.Longitude;
        _needSave = true;
      }
    }

    /// <summary>
    /// A negative FileSize marks the size as unknown. If the AFC lookup returns no entry, the size
    /// stays negative.
    /// </summary>
    private void UpdateFileSize()
    {
      if (_itemInfo.FileSize < 0L)
      {
        AfcFileManager.FileEntry entry = _mediaDb.MediaDb.Device.AfcConnection.FileManager.GetFileEntry(_itemInfo.DeviceFilePath);

        if (entry != null)
        {
          _itemInfo.FileSize = entry.Size;
        }
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Returns null when GetSyncProcedure built no procedure, for example when the change was
    /// settled inline.
    /// </summary>
    public IAsyncOperation Synchronize(ZALRELIN.Device.SyncItemCompletedHandler callback, object userState)
    {
      AsyncProcedure procedure = GetSyncProcedure(callback, userState);

      _mediaDb.MediaDb.QueueProcedure(procedure);

      return procedure;
    }

    /// <summary>
    /// For Modified, builds an Update procedure whose completion clears New and Replaced. For
    /// Added, a New item is accepted at once and reported as a successful Add without touching the
    /// device. Otherwise, a Device-category db gets an import procedure, and any other db registers
    /// the item and builds an Add procedure. For Deleted, a New item is likewise settled inline,
    /// and otherwise a Delete procedure is built. Any other state yields null.
    /// </summary>
    internal AsyncProcedure GetSyncProcedure(ZALRELIN.Device.SyncItemCompletedHandler callback, object userState)
    {
      SyncProcedure procedure = null;

      switch (ChangeState)
      {
        case ItemChangeState.Modified:
          procedure = CreateSyncProcedure(callback, userState, SyncOperation.Update, new ZALRELIN.Device.SyncCompletedHandler(OnUpdateCompleted));
          break;

        case ItemChangeState.Added:
          if ((_itemInfo.Flags & MediaItemFlags.New) != MediaItemFlags.New)
          {
            if (_mediaDb.Category == MediaDbInfo.CategoryType.Device)
            {
              procedure = CreateImportProcedure(callback, userState);
            }
            else if ((_itemInfo.Flags & MediaItemFlags.Registering) != MediaItemFlags.Registering)
            {
              // The Registering flag blocks a second registration while an Add is pending, so a
              // repeated request returns null until OnAddCompleted clears the flag.
              _mediaDb.MediaDb.Device.Register(this, _mediaDb);
              _itemInfo.Flags |= MediaItemFlags.Registering;

              procedure = CreateSyncProcedure(callback, userState, SyncOperation.Add, new ZALRELIN.Device.SyncCompletedHandler(OnAddCompleted));
            }
          }
          else
          {
            AcceptChanges();

            if (callback != null)
            {
              callback(this, new ZALRELIN.Device.SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncOperation.Add));
            }
          }
          break;

        case ItemChangeState.Deleted:
          if ((_itemInfo.Flags & MediaItemFlags.New) != MediaItemFlags.New)
          {
            // No completion handler is passed, so flags are left as they are after a delete.
            procedure = CreateSyncProcedure(callback, userState, SyncOperation.Delete, null);
          }
          else
          {
            AcceptChanges();

            if (callback != null)
            {
              callback(this, new ZALRELIN.Device.SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncOperation.Delete));
            }
          }
          break;
      }

      return procedure;
    }

    private SyncProcedure CreateSyncProcedure(ZALRELIN.Device.SyncItemCompletedHandler callback, object userState, SyncOperation operation, ZALRELIN.Device.SyncCompletedHandler completed)
    {
      SyncProcedure procedure = new MediaSyncProcedure(Database, this, new ProcedureCondition(CanExecute), completed, userState, callback, operation);

      return procedure;
    }

    private SyncProcedure CreateImportProcedure(ZALRELIN.Device.SyncItemCompletedHandler callback, object userState)
    {
      return new CategoryImportProcedure(this, callback, userState);
    }

    /// <summary>
    /// The condition passed to every sync procedure built here, always allowing it to run.
    /// </summary>
    private bool CanExecute(AsyncProcedure procedure, object state)
    {
      return true;
    }

    private void OnUpdateCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
    {
      ClearPendingFlags();
    }

    private void OnAddCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
    {
      // Runs whatever the result, so a failed Add can be registered again on a later sync.
      _itemInfo.Flags &= ~MediaItemFlags.Registering;
    }

    /// <summary>
    /// The cast throws if the source is not a LocalSourceFile. Delegate.Combine places
    /// OnReplaceCompleted before the caller's callback, and a null callback leaves only
    /// OnReplaceCompleted. The Replaced flag stays set until ClearPendingFlags runs.
    /// </summary>
    public IAsyncOperation ReplaceFile(ISourceFile file, ZALRELIN.Device.SyncCompletedHandler callback, object userState)
    {
      _itemInfo.Flags |= MediaItemFlags.Replaced;
      FileSize = ((LocalSourceFile)file).Length;

      ZALRELIN.Device.SyncCompletedHandler handler = new ZALRELIN.Device.SyncCompletedHandler(OnReplaceCompleted);
      handler = (ZALRELIN.Device.SyncCompletedHandler)Delegate.Combine(handler, callback);

      ReplaceFileProcedure procedure = new ReplaceFileProcedure(Database, this, file, handler, userState);

      _mediaDb.MediaDb.QueueProcedure(procedure);

      return procedure;
    }

    /// <summary>
    /// On failure, the change state is kept so the item still shows as pending.
    /// </summary>
    private void OnReplaceCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
    {
      if (e.Result == SyncResult.Success)
      {
        if (ChangeState != ItemChangeState.Unchanged)
        {
          AcceptChanges();
        }
      }
    }

    /// <summary>
    /// Queued on the AFC file manager directly rather than on the database's procedure queue.
    /// </summary>
    public IAsyncOperation ExportThumbnail(IDestinationFile destination, System.Drawing.Size size, ZALRELIN.Device.SyncCompletedHandler callback, object userState)
    {
      ThumbnailExportProcedure procedure = new ThumbnailExportProcedure(_mediaDb.MediaDb, this, destination, size, callback, userState);

      _mediaDb.MediaDb.Device.AfcConnection.FileManager.Queue(procedure);

      return procedure;
    }

    public IAsyncOperation AddFile(ISourceFile file, ZALRELIN.Device.SyncCompletedHandler callback, object userState)
    {
      throw new NotSupportedException();
    }

    public IAsyncOperation Export(IDestinationFile destination, ZALRELIN.Device.SyncCompletedHandler callback, object userState)
    {
      return Database.Device.FileStorage.Export(DeviceFilePath, destination, callback, userState);
    }

    /// <summary>
    /// Downloads the main file and, if present, its companion into the folder under their own
    /// names. The individual downloads get no callbacks, so completion is reported only through the
    /// composite operation.
    /// </summary>
    public IAsyncOperation Export(DestinationFolder folder, ZALRELIN.Device.SyncCompletedHandler callback, object userState)
    {
      CompositeAsyncOperation operation = new CompositeAsyncOperation(callback, userState);

      operation.Add(Database.Device.AfcConnection.FileManager.Download(DeviceFilePath, (IDestinationFile)folder.CreateFile(FileName), (ZALRELIN.Device.SyncCompletedHandler)null, null));

      if (HasCompanionFile)
      {
        operation.Add(Database.Device.AfcConnection.FileManager.Download(CompanionFilePath, (IDestinationFile)folder.CreateFile(CompanionFileName), (ZALRELIN.Device.SyncCompletedHandler)null, null));
      }

      operation.Start(false);

      return operation;
    }

    /// <summary>
    /// The cached copy is used only if its path is non-empty and the file exists. Otherwise the
    /// device path is opened with the same mode and options.
    /// </summary>
    public Stream OpenStream(FileAccessMode mode, FileOptions options)
    {
      if (!string.IsNullOrEmpty(_cachedFilePath))
      {
        if (Database.Device.FileStorage.Exists(_cachedFilePath))
        {
          return Database.Device.FileStorage.Open(_cachedFilePath, mode, options);
        }
      }

      return Database.Device.FileStorage.Open(DeviceFilePath, mode, options);
    }

    /// <summary>
    /// Clears only New and Replaced; other flags such as Registering and Locked are kept.
    /// </summary>
    internal void ClearPendingFlags()
    {
      _itemInfo.Flags &= ~(MediaItemFlags.New | MediaItemFlags.Replaced);
    }
    #endregion

    #region Properties
    public IosMediaDb MediaDb
    {
      get
      {
        return _mediaDb;
      }
    }

    /// <summary>
    /// Null when the item has no media db.
    /// </summary>
    public IosMediaDatabase Database
    {
      get
      {
        if (_mediaDb != null)
        {
          return _mediaDb.MediaDb;
        }

        return null;
      }
    }

    object IOwnedItem.Owner
    {
      get
      {
        return MediaDb;
      }
    }

    public int Index { get { return _itemInfo.Index; } internal set { _itemInfo.Index = value; } }

    public string UniqueRemoteFilePath { get { return _itemInfo.RemoteFilePath; } }

    public string RelativeRemoteFilePath
    {
      get
      {
        return _itemInfo.RemoteFilePath;
      }
      set
      {
        _itemInfo.RemoteFilePath = value;
      }
    }

    public string RelativeDownloadFilePath
    {
      get 
      {
        return string.IsNullOrEmpty(_relativeDownloadFilePath) ? _itemInfo.RemoteFilePath : _relativeDownloadFilePath;
      }
    }

    public string Title
    {
      get
      {
        return _itemInfo.Title;
      }
      set
      {
        _itemInfo.Title = value;
      }
    }

    public string OriginTitle { get { return _itemInfo.OriginTitle; } }

    public string FileName
    {
      get { return _itemInfo.FileName; }
      set { _itemInfo.FileName = value; }
    }

    public string OriginFileName
    {
      get { return _itemInfo.OriginFileName; }
      set { _itemInfo.OriginFileName = value; }
    }

    public string Extension { get { return _itemInfo.Extension; } }

    public string DeviceFilePath { get { return _itemInfo.DeviceFilePath; } }

    public long FileSize
    {
      get { return _itemInfo.FileSize; }
      set { _itemInfo.FileSize = value; }
    }

    public double DateAdded
    {
      get { return _itemInfo.DateAdded; }
      set { _itemInfo.DateAdded = value; }
    }

    /// <summary>
    /// The time is stored as a double via DateTimeConverter. Writing through this property marks
    /// _creationTimeChanged, while CreationTimeValue writes the raw double without marking it.
    /// </summary>
    public DateTime CreationTimeUtc
    {
      get
      {
        return DateTimeConverter.FromDouble(_itemInfo.CreationTime);
      }
      set
      {
        _itemInfo.CreationTime = DateTimeConverter.ToDouble(value);
        _creationTimeChanged = true;
      }
    }

    /// <summary>
    /// Like CreationTimeUtc, but marks _fileTimeChanged.
    /// </summary>
    public DateTime FileModificationTimeUtc
    {
      get
      {
        return DateTimeConverter.FromDouble(_itemInfo.ModificationTime);
      }
      set
      {
        _itemInfo.ModificationTime = DateTimeConverter.ToDouble(value);
        _fileTimeChanged = true;
      }
    }

    internal double CreationTimeValue
    {
      get { return _itemInfo.CreationTime; }
      set { _itemInfo.CreationTime = value; }
    }

    internal double ModificationTimeValue
    {
      get { return _itemInfo.ModificationTime; }
      set { _itemInfo.ModificationTime = value; }
    }

    public double Latitude
    {
      get { return _itemInfo.Latitude; }
      set { _itemInfo.Latitude = value; }
    }

    public double Longitude
    {
      get { return _itemInfo.Longitude; }
      set { _itemInfo.Longitude = value; }
    }

    public int SortIndex { get { return _itemInfo.SortIndex; } }

    public ZALRELIN.Device.PhotoOrientation PhotoOrientation { get { return _itemInfo.PhotoOrientation; } }

    public string Plugin { get { return MediaDb.Name; } }

    public MediaCodec CodecType { get { return _itemInfo.CodecType; } }

    public ZALRELIN.Device.MediaType MediaType
    {
      get { return _itemInfo.MediaType; }
      set { _itemInfo.MediaType = value; }
    }

    public string Production
    {
      get { return _itemInfo.Production; }
      set { _itemInfo.Production = value; }
    }

    public MediaItemFlags ItemState
    {
      get { return _itemInfo.Flags; }
    }

    /// <summary>
    /// AudioVideo items map to Phone in a Device-category db and to Video otherwise. Every other
    /// media type, including the default Audio, maps to Music.
    /// </summary>
    public ZALRELIN.Device.MediaCategoryType MediaCategory
    {
      get
      {
        if (MediaType == ZALRELIN.Device.MediaType.AudioVideo)
        {
          if (_mediaDb.Category == MediaDbInfo.CategoryType.Device)
          {
            return ZALRELIN.Device.MediaCategoryType.Phone;
          }
          else
          {
            return ZALRELIN.Device.MediaCategoryType.Video;
          }
        }
        else
        {
          return ZALRELIN.Device.MediaCategoryType.Music;
        }
      }
    }

    public System.Drawing.Size IconSize
    {
      get
      {
        return _itemInfo.IconSize;
      }
      set
      {
        _itemInfo.IconSize = value;
      }
    }

    public double MediaHeight
    {
      get
      {
        return _itemInfo.MediaHeight;
      }
      set
      {
        _itemInfo.MediaHeight = value;
      }
    }

    /// <summary>
    /// These tag properties are fixed: the getters return empty or zero and the setters discard the
    /// value.
    /// </summary>
    public string Artists { get { return string.Empty; } set { } }

    public string AlbumGenres { get { return string.Empty; } set { } }

    public string Genres { get { return string.Empty; } set { } }

    public int TrackPosition { get { return 0; } set { } }

    public bool HasCompanionFile
    {
      get
      {
        return _itemInfo.HasCompanionFile;
      }
    }

    public string CompanionFileName
    {
      get
      {
        return _itemInfo.CompanionFileName;
      }
    }

    public string CompanionFilePath
    {
      get
      {
        return _itemInfo.CompanionFilePath;
      }
    }

    /// <summary>
    /// True when the Locked bit is set in the record's flags.
    /// </summary>
    public bool IsLocked
    {
      get
      {
        return (_itemInfo.Flags & MediaItemFlags.Locked) == MediaItemFlags.Locked;
      }
    }
    #endregion

    /// <summary>
    /// Mutable record behind every property. Defaults: Flags is Default, SortIndex is -1, MediaType
    /// is Audio, CodecType is Unknown, FileSize is 0, and latitude and longitude start at positive
    /// infinity.
    /// </summary>
    public class ItemInfo : MediaItemInfoBase
    {
      public int Index;
      public string RemoteFilePath;
      public string Title;
      public string OriginTitle;
      public string FileName;
      public string OriginFileName;
      public string Extension;
      public string DeviceFilePath;
      public long FileSize;
      public double DateAdded;
      public double CreationTime;
      public double ModificationTime;
      public double Longitude;
      public double Latitude;
      public double MediaHeight;
      public System.Drawing.Size IconSize;
      public ZALRELIN.Device.PhotoOrientation PhotoOrientation;
      public string Production;
      public bool HasCompanionFile;
      public string CompanionFilePath;
      public string CompanionFileName;
      public MediaItemFlags Flags;
      public int Revision;
      public MediaCodec CodecType = MediaCodec.Unknown;
      public ZALRELIN.Device.MediaType MediaType = ZALRELIN.Device.MediaType.Audio;
      public int SortIndex = -1;

      public ItemInfo()
      {
        Flags = MediaItemFlags.Default;
        Longitude = double.PositiveInfinity;
        Latitude = double.PositiveInfinity;
      }

      /// <summary>
      /// The path is sanitised with '_' before its parts are taken. For "clip.MOV" this gives Title
      /// "clip", FileName "clip.MOV" and Extension "MOV". An empty path leaves the name fields
      /// unset. DateAdded uses local time, and latitude and longitude are reset to positive
      /// infinity.
      /// </summary>
      public void Initialize(int index, string remoteFilePath, string localFilePath, ZALRELIN.Device.MediaType mediaType, DateTime creationTime, DateTime modificationTime)
      {
        localFilePath = PathUtility.ReplaceInvalidChars(localFilePath, '_');

        if (!string.IsNullOrEmpty(localFilePath))
        {
          Title = Path.GetFileNameWithoutExtension(localFilePath);
          OriginTitle = Title;
          FileName = Path.GetFileName(localFilePath);
          OriginFileName = FileName;
          Extension = Path.GetExtension(localFilePath).TrimStart('.');
          DeviceFilePath = string.Empty;
        }

        Index = index;
        RemoteFilePath = remoteFilePath;
        MediaType = mediaType;
        DateAdded = DateTimeConverter.ToDouble(DateTime.Now);
        CreationTime = DateTimeConverter.ToDouble(creationTime);
        ModificationTime = DateTimeConverter.ToDouble(modificationTime);
        Longitude = double.PositiveInfinity;
        Latitude = double.PositiveInfinity;
      }
    }
  }

  /// <summary>
  /// Adds no behaviour and wraps an existing record exactly as the IosMedia record constructor
  /// does.
  /// </summary>
  internal class IosDeviceMedia : IosMedia
  {
    public IosDeviceMedia(IosMediaDb mediaDb, IosMedia.ItemInfo info) : base(mediaDb, info)
    {
    }
  }
}

using System;
using System.IO;

namespace ZALRELIN.Device.IOS {
  #region MobileSync Methods DownloadMedia UploadMedia 
  /// <summary>
  /// device supports this sync method.
  /// </summary>
  [Flags]
  public enum MobileSyncMethods : long {
    /// <summary>
    /// Each member is a single bit, so a device's supported methods are OR-ed together. For
    /// example, MANIFEST | PLAYLIST0 is 0x3.
    /// </summary>
    MANIFEST = 0x00000001,
    /// <summary>
    /// PLAYLIST0 and PLAYLIST1 are separate bits, 0x2 and 0x4. A device can report either one,
    /// both, or neither.
    /// </summary>
    PLAYLIST0 = 0x00000002,
    PLAYLIST1 = 0x00000004,
    ALPLIST = 0x00000008,
    GENRELIST = 0x00000010,
    ARTISTLIST = 0x00000020,
    COMPOSERLIST = 0x00000040,
    ALBUMARTISTLIST = 0x00000080,
    SHOWLIST = 0x00000100,
    PODCASTLIST = 0x00000200,
    /// <summary>
    /// CONTAINERITEM0 through CONTAINERITEM2 take three consecutive bits, 0x400, 0x800 and 0x1000.
    /// </summary>
    CONTAINERITEM0 = 0x00000400,
    CONTAINERITEM1 = 0x00000800,
    /// <summary>
    /// CONTAINERITEM2 is the highest bit in use, so every valid combination fits below 0x2000.
    /// </summary>
    CONTAINERITEM2 = 0x00001000,
    None = 0,
    Add = 0x00002000,
    AllCancel = 0x00004000,
    Auto = 0x00008000,
    Background = 0x00010000,
    Backup = 0x00020000,
    CanDeleteSingle = 0x00040000,
    CanInsertSingle = 0x00080000,
    CanUpdateSingle = 0x00100000,
    Clear = 0x00200000,
    Copy = 0x00400000,
    DeleteAll = 0x00800000,
    DeleteOne = 0x01000000,
    DirectImport = 0x02000000,
    Fast = 0x04000000,
    FileRelay = 0x08000000,
    FormFile = 0x10000000,
    Incremental = 0x20000000,
    Individual = 0x40000000,
    Iterate = 0x0000000080000000L,
    KnowAdded = 0x0000000100000000L,
    KnowDeleted = 0x0000000200000000L,
    KnowModified = 0x0000000400000000L,
    List = 0x0000000800000000L,
    Load = 0x0000001000000000L,
    Manual = 0x0000002000000000L,
    Merge = 0x0000004000000000L,
    NewAdd = 0x0000008000000000L,
    Normal = 0x0000010000000000L,
    OldSchool = 0x0000020000000000L,
    Overwrite = 0x0000040000000000L,
    Page = 0x0000080000000000L,
    RandomAccess = 0x0000100000000000L,
    Read = 0x0000200000000000L,
    ReadDB = 0x0000400000000000L,
    ReadSync = 0x0000800000000000L,
    Refresh = 0x0001000000000000L,
    Replace = 0x0002000000000000L,
    Save = 0x0004000000000000L,
    SelfMove = 0x0008000000000000L,
    Sequential = 0x0010000000000000L,
    Serialize = 0x0020000000000000L,
    Snapshot = 0x0040000000000000L,
    Sync = 0x0080000000000000L,
    SyncCopy = 0x0100000000000000L,
    Synchronize = 0x0200000000000000L,
    Update = 0x0400000000000000L,
    WayReadSync = 0x0800000000000000L,
    Write = 0x1000000000000000L,
    WriteDB = 0x2000000000000000L,
    WriteSync = 0x4000000000000000L,
    /// <summary>
    /// The device-generation ways of a full load are combinations of the ways above (the
    /// generation in the name carries no bit of its own): old-school or fast, full load or not.
    /// </summary>
    OldSchool_Touch57_FullLoad = OldSchool | Load,
    Fast_Touch58_FullLoad = Fast | Load,
    Fast_Touch75 = Fast,
    All = ~0L,
  }
  /// <summary>
  /// Flags lets several supports combine. BaseMedia | ExtraList is 0x9.
  /// </summary>
  [Flags]
  public enum MobileSyncSupports : long {
    BaseMedia = 0x00000001,
    ExtraSync = 0x00000002,
    ExtraInfo = 0x00000004,
    ExtraList = 0x00000008,
    Add = 0x00000010,
    AddOnly = 0x00000020,
    AddRange = 0x00000040,
    Added = 0x00000080,
    Airplane = 0x00000100,
    Async = 0x00000200,
    Batching = 0x00000400,
    Bidirectional = 0x00000800,
    Clear = 0x00001000,
    Commit = 0x00002000,
    Customizable = 0x00004000,
    DelayCommit = 0x00008000,
    Delete = 0x00010000,
    DeleteAll = 0x00020000,
    Function = 0x00040000,
    LargeFile = 0x00080000,
    Load = 0x00100000,
    Modify = 0x00200000,
    Normal = 0x00400000,
    Read = 0x00800000,
    Real = 0x01000000,
    Regular = 0x02000000,
    ResolveSyncConflict = 0x04000000,
    Retrieve = 0x08000000,
    Save = 0x10000000,
    SaveToDatabase = 0x20000000,
    SmallFile = 0x40000000,
    SupportCreateAirSync = 0x0000000080000000L,
    SupportPartialLoad = 0x0000000100000000L,
    Sync = 0x0000000200000000L,
    SyncMedia = 0x0000000400000000L,
    SyncSelected = 0x0000000800000000L,
    SyncXmp = 0x0000001000000000L,
    Transaction = 0x0000002000000000L,
    Unidirectional = 0x0000004000000000L,
    Update = 0x0000008000000000L,
    Write = 0x0000010000000000L,
    All = ~0L,
  }
  #endregion

  #region MediaDBType
  /// <summary>
  /// The values are powers of two, but the enum has no Flags attribute, so combined values print as
  /// numbers rather than as member names.
  /// </summary>
  public enum MediaDBType {
    /// <summary>
    /// None is zero and is the default value of MediaDBType.
    /// </summary>
    None = 0,
    Audio = 0x1,
    Video = 0x2,
    Photo = 0x4,
    Text = 0x8,
  }
  #endregion

  #region MediaDBCategory Support
  /// <summary>
  /// The values are bit masks, so a category query can name several at once. For example, Music |
  /// Movie is 0x03.
  /// </summary>
  public enum MediaDBCategoryType {
    None = 0x00,
    /// <summary>
    /// All is 0x1FF, which is every bit from Music (0x01) through HomeVideos (0x100): nine bits,
    /// 1+2+…+256 = 511.
    /// </summary>
    All = 0x1FF,
    Music = 0x01,
    Movie = 0x02,
    Podcast = 0x04,
    Audiobook = 0x08,
    iTunesU = 0x10,
    MusicVideo = 0x20,
    TVShow = 0x40,
    /// <summary>
    /// Unknown takes its own bit, 0x80, so it is included in All and can be selected or excluded
    /// like any other category.
    /// </summary>
    Unknown = 0x80,
    /// <summary>
    /// HomeVideos, at 0x100, is the highest bit that All covers. A new bit above it would fall
    /// outside All unless All is widened.
    /// </summary>
    HomeVideos = 0x100,
  }
  #endregion

  #region PlaylistInfo
  /// <summary>
  /// IPlayListInfo is read-only. Titles are changed through IMediaDB.EditPlaylist rather than on
  /// this object.
  /// </summary>
  public interface IPlayListInfo {
    long Id { get; }
    string Title { get; }
    string Description { get; }
    DateTime CreateTime { get; }
    /// <summary>
    /// SmartCriteria and SmartInfo are opaque byte arrays that are passed through as they are. They
    /// are only meaningful when Smart is true.
    /// </summary>
    byte[] SmartCriteria { get; }
    byte[] SmartInfo { get; }//descriptor
    /// <summary>
    /// 智能列表
    /// </summary>
    bool Smart { get; }
    /// <summary>
    /// is hidden or not
    /// </summary>
    bool Hidden { get; }
  }
  /// <summary>
  /// IPlaylistMetaInfo groups the smart-playlist fields without the playlist's identity or title.
  /// </summary>
  public interface IPlaylistMetaInfo {
    bool IsSmart { get; }
    byte[] SmartCriteria { get; }
    byte[] SmartInfo { get; }
  }
  #endregion
  /// <summary>
  /// IMediaDB is disposable in addition to batching, so callers release it when finished.
  /// </summary>
  public interface IMediaDB : IBatchDB, IDisposable {
    /// <summary>
    /// MobileSyncMethods
    /// </summary>
    MobileSyncMethods SyncMethods { get; }
    /// <summary>
    /// MobileSyncSupports
    /// </summary>
    MobileSyncSupports SyncSupports { get; }
    #region Media
    #region Operation
    /// <summary>
    /// GetMediaCount
    /// </summary>
    /// <param name="count"></param>
    /// <param name="category"></param>
    /// <returns></returns>
    bool GetMediaCount(out int count, MediaDBCategoryType category);
    /// <summary>
    /// GetMediaSize
    /// </summary>
    /// <param name="size"></param>
    /// <param name="category"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool GetMediaSize(out long size, MediaDBCategoryType category, IProgress progress);
    /// <summary>
    /// Clear
    /// </summary>
    /// <param name="category"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool Clear(MediaDBCategoryType category, IProgress progress);
    /// <summary>
    /// GetMedias
    /// </summary>
    /// <param name="category"></param>
    /// <returns></returns>
    Media[] GetMedias(MediaDBCategoryType category);
    /// <summary>
    /// GetMedia
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    Media GetMedia(long id);
    /// <summary>
    /// EditMedia
    /// </summary>
    /// <param name="media"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool EditMedia(Media media, IProgress progress);
    /// <summary>
    /// DeleteMedia
    /// </summary>
    /// <param name="id"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool DeleteMedia(long id, IProgress progress);
    /// <summary>
    /// ReadArtwork
    /// </summary>
    /// <param name="id"></param>
    /// <param name="destStream"></param>
    /// <param name="height"></param>
    /// <param name="width"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool ReadArtwork(long id, Stream destStream, int height, int width, IProgress progress);
    /// <summary>
    /// DownloadMedia
    /// </summary>
    /// <param name="id"></param>
    /// <param name="destStream"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool DownloadMedia(long id, Stream destStream, IProgress progress);
    /// <summary>
    /// BeginAddMedia
    /// </summary>
    /// <param name="mediaId"></param>
    /// <param name="category"></param>
    /// <returns></returns>
    bool BeginAddMedia(out long mediaId, MediaDBCategoryType category);
    /// <summary>
    /// UploadMedia
    /// </summary>
    /// <param name="mediaId"></param>
    /// <param name="name"></param>
    /// <param name="srcStream"></param>
    /// <param name="category"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool UploadMedia(long mediaId,string name,Stream srcStream, MediaDBCategoryType category,IProgress progress);
    /// <summary>
    /// EndAddMedia
    /// </summary>
    /// <param name="uploadId"></param>
    /// <param name="category"></param>
    /// <param name="fixedId"></param>
    /// <returns></returns>
    bool EndAddMedia(long uploadId, MediaDBCategoryType category, out long fixedId);
    #endregion
    #endregion
    #region Playlist
    /// <summary>
    /// GetPlaylists
    /// </summary>
    /// <returns></returns>
    IPlayListInfo[] GetPlaylists();
    /// <summary>
    /// GetPlaylistInfo
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    IPlayListInfo GetPlaylist(long id);
    /// <summary>
    /// GetPlaylistMedias
    /// </summary>
    /// <param name="id"></param>
    /// <param name="category"></param>
    /// <returns></returns>
    long[] GetPlaylistMedias(long id,MediaDBCategoryType category);
    /// <summary>
    /// BeginAddPlaylist
    /// </summary>
    /// <returns></returns>
    bool BeginAddPlaylist(out long id);
    /// <summary>
    /// AddPlaylist
    /// </summary>
    /// <param name="id"></param>
    /// <param name="title"></param>
    /// <param name="playlist"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool AddPlaylist(long id, string title, out IPlayListInfo playlist, IProgress progress);
    /// <summary>
    /// EndAddPlaylist
    /// </summary>
    /// <param name="id"></param>
    /// <param name="fixedId"></param>
    /// <returns></returns>
    bool EndAddPlaylist(long id, out long fixedId);
    /// <summary>
    /// DeletePlaylist
    /// </summary>
    /// <param name="id"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool DeletePlaylist(long id, IProgress progress);
    /// <summary>
    /// EditPlaylist
    /// </summary>
    /// <param name="id"></param>
    /// <param name="title"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool EditPlaylist(long id, string title, IProgress progress);
    /// <summary>
    /// AddMediaToPlaylist
    /// </summary>
    /// <param name="id"></param>
    /// <param name="mediaId"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool AddMediaToPlaylist(long id, long mediaId, IProgress progress);
    /// <summary>
    /// RemoveMediaFromPlaylist
    /// </summary>
    /// <param name="id"></param>
    /// <param name="mediaId"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool RemoveMediaFromPlaylist(long id,long mediaId,IProgress progress);
    #endregion
    /// <summary>
    /// GetSupportCategory returns a MediaDBCategoryType mask. Callers test individual bits against
    /// it before asking for a category.
    /// </summary>
    MediaDBCategoryType GetSupportCategory();
  }
}

using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM {
  #region ICam
  /// <summary>
  /// PhotoLib IPhotoDB
  /// </summary>
  [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("FE465FBE-9AF3-4F6A-A521-057B0AE05DEE")]
  public interface ICam {
    /// <summary>
    /// SetDevAccess
    /// </summary>
    /// <param name="devHandle"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int SetDevAccess(IntPtr devHandle);
    /// <summary>
    /// UpdataToDev
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int UpdataToDev();
    /// <summary>
    /// DownloadDB
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int DownloadDB();
    /// <summary>
    /// GetAlbumCount
    /// </summary>
    /// <param name="albumCount"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetAlbumCount(out int albumCount);
    /// <summary>
    /// Get photo album name.
    /// </summary>
    /// <param name="albumID"></param>
    /// <param name="albumName"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetPhotoAlbumName(int albumID, [MarshalAs(UnmanagedType.BStr)]out string albumName);
    /// <summary>
    /// Get Photo Album info
    /// </summary>
    /// <param name="albumIndex"></param>
    /// <param name="albumID"></param>
    /// <param name="photoCount"></param>
    /// <param name="videoCount"></param>
    /// <param name="albumKind"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetPhotolibAlbum(int albumIndex, out int albumID, out int photoCount, out int videoCount, out int albumKind);
    /// <summary>
    /// GetCamAlbum 
    /// </summary>
    /// <param name="camAlbumID"></param>
    /// <param name="photoCount"></param>
    /// <param name="videoCount"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetCamAlbum(out int camAlbumID, out int photoCount, out int videoCount);
    /// <summary>
    /// Get photo count in album
    /// </summary>
    /// <param name="albumID"></param>
    /// <param name="photoCount"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetAlbumPhotoCount(int albumID,out int photoCount);
    /// <summary>
    /// Get photo info
    /// </summary>
    /// <param name="albumID"></param>
    /// <param name="photoIndex"></param>
    /// <param name="type"></param>
    /// <param name="photoInfo"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetPhotoInfo(int albumID, int photoIndex, int type, out PhotoInfo photoInfo);
    /// <summary>
    /// Get video info
    /// </summary>
    /// <param name="albumID"></param>
    /// <param name="videoIndex"></param>
    /// <param name="photoInfo"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetVideoInfo(int albumID, int videoIndex, out PhotoInfo photoInfo);
    /// <summary>
    /// Edit album title
    /// </summary>
    /// <param name="newTitle"></param>
    /// <param name="albumID"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int EditAlbumTitle([MarshalAs(UnmanagedType.BStr)]string newTitle, int albumID);
    /// <summary>
    /// Delete One File From Album
    /// </summary>
    /// <param name="albumID"></param>
    /// <param name="photoID"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int DelOneFileFromAlbum(int albumID, int photoID);
    /// <summary>
    /// Delete only one video from camera
    /// </summary>
    /// <param name="photoID"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int DelOneVideoFromCam(int photoID);
    /// <summary>
    /// Delete album
    /// </summary>
    /// <param name="albumID"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int DelAlbum(int albumID);
    /// <summary>
    /// Add Album
    /// </summary>
    /// <param name="newAlbumName"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int AddAlbum([MarshalAs(UnmanagedType.BStr)]string newAlbumName);
    /// <summary>
    /// Get thumb max
    /// </summary>
    /// <param name="thumbMaxIndex"></param>
    /// <param name="emType"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetThumbMax(out int thumbMaxIndex, emPhotodbDataType emType);
    /// <summary>
    /// Add photo
    /// </summary>
    /// <param name="albumID"></param>
    /// <param name="type"></param>
    /// <param name="photoInfo"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int AddPhoto(int albumID, int type, ref PhotoInfo photoInfo);
    /// <summary>
    /// Get album file size
    /// </summary>
    /// <param name="albumID"></param>
    /// <param name="totalSize"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetAlbumFileSize(int albumID, out int totalSize);
    /// <summary>
    /// Get info by photo ID, such as Path
    /// </summary>
    /// <param name="photoID"></param>
    /// <param name="photoInfo"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetInfoByID(int photoID, out PhotoInfo photoInfo);
    /// <summary>
    /// GetAlbumKind
    /// </summary>
    /// <param name="albumIndex"></param>
    /// <param name="albumKind"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetAlbumKind(int albumIndex, out int albumKind);
    /// <summary>
    /// Delete one file.
    /// </summary>
    /// <param name="photoID"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int DelOneFile(int photoID);
  }
  #endregion
}

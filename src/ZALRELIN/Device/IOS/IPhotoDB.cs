/*
 * Disposable photo store interface: counts and total size come back through out parameters with a
 * bool for success, albums and photos are looked up by id, album or asset type, and thumbnails or
 * original image data are copied into a caller's Stream with optional progress. It also deletes
 * photos and files, and it offers a BeginWrite/EndWrite pair that take copy and delete flags.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.IOS
{
    public interface IPhotoDB : IDisposable
    {
        bool GetPhotoCount(out int count);

        bool GetPhotoSize(out long size, IProgress progress);

        IAlbumInfo[] GetAlbums();

        IAlbumInfo GetAlbum(int id);

        IPhotoInfo[] GetPhotos(int albumId);

        IPhotoInfo[] GetPhotos(AssetType type);

        IPhotoInfo GetPhoto(int id);

        int MajorVersion();

        bool ReadPhotoThumbData(int id, Stream destStream, int height, int width, IProgress progress);

        bool ReadPhotoThumb(int id, int majorVersion, int thumbnailindex, string backupPath);

        bool ReadAlbumThumbData(int id, Stream destStream, int height, int width, IProgress progress);

        bool ReadSrcPhotoData(int id, Stream destStream, IProgress progress);

        bool DeletePhoto(int photoId, IProgress progress);

        bool ClearPhotos();

        bool DeletePhotoFiles(string[] pathList);

        void DeleteChangesFiles();

        bool BeginWrite(bool needCopy);

        void EndWrite(bool needDeleteSrc);

        IPhotoInfo[] GetAllPhotos();

        IPhotoInfo[] GetCameraPhotos();
    }
}

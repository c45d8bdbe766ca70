/*
 * Data-access interface over a photo database reached through SqliteHelper. Most operations come
 * in two forms, one without and one with a SqliteHelper argument, so a caller can run several
 * calls on a single helper taken from GetSqliteHelper. Results are the concrete AlbumInfo5 and
 * PhotoInfo5 types, except GetAlbums() without a helper, which returns IAlbumInfo; success is
 * reported as a bool, with data in out parameters.
 */
namespace ZALRELIN.Device.IOS
{
    public interface IPhotoDao
    {
        /// <summary>
        /// Returns a helper that can be passed to the overloads below that take one.
        /// </summary>
        ZALRELIN.Common.Data.SqliteHelper GetSqliteHelper(bool isUseSrcDB);

        bool GetPhotoCount(out int count);

        bool GetPhotoCount(out int count, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        bool GetPhotoSize(out long size);

        bool GetPhotoSize(out long size, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        IAlbumInfo[] GetAlbums();

        AlbumInfo5[] GetAlbums(ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        AlbumInfo5 GetAlbum(int id);

        AlbumInfo5 GetAlbum(int id, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        /// <summary>
        /// Albums, and photos further down, can be looked up by a byte-array id as well as by an
        /// int id.
        /// </summary>
        AlbumInfo5 GetAlbum(byte[] id);

        AlbumInfo5 GetAlbum(byte[] id, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        bool EditAlbum(int albumId, string title);

        bool EditAlbum(int albumId, string title, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        bool DeleteAlbum(int albumId, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        bool DeleteAlbum(int albumId);

        bool AddAlbum(string title, out AlbumInfo5 album, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        bool AddPhotoToAlbum(int photoId, int albumId, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        bool RemovePhotoFromAlbum(int photoId, int albumId, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        /// <summary>
        /// Produces a new photo id through the out parameter and reports success as a bool.
        /// </summary>
        bool CreateNewId(out int photoId);

        bool AddPhoto(int id, out PhotoInfo5 photo, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        bool DeletePhoto(int id);

        bool ClearPhotos();

        PhotoInfo5[] GetPhotos(int albumId);

        PhotoInfo5[] GetPhotos(int albumId, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        PhotoInfo5[] GetPhotos(AssetType assetType);

        PhotoInfo5 GetPhoto(int id);

        PhotoInfo5 GetPhoto(byte[] id);

        PhotoInfo5 GetPhoto(int id, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        PhotoInfo5 GetPhoto(byte[] id, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        /// <summary>
        /// Looks up a PrimaryKey by name through the given helper.
        /// </summary>
        PrimaryKey GetPrimaryKeyByName(string name, ZALRELIN.Common.Data.SqliteHelper sqliteHelper);

        PhotoInfo5[] GetAllPhotos();

        PhotoInfo5[] GetCameraPhotos();

        string DBPath { get; }

        string GetdbRebuildUuid();

        void SetCancel(bool bRet);
    }
}

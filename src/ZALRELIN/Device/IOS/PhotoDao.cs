/*
 * Reads and edits a device photo library kept in SQLite through Mono.Data.Sqlite. GetSqliteHelper
 * sends reads to the source database file and writes to a separate copy. The constructor picks a
 * query prefix by OS major version, then reads a cached photo count and two relation numbers from
 * Z_PRIMARYKEY. Those numbers fill the link-table name templates for versions other than 5, 6 and
 * 7, which have fixed statements. All queries turn rows into AlbumInfo5 or PhotoInfo5 through two
 * shared private DataRow mappers, and a synthetic All Photos album with id -1 sits beside the real
 * ones. Many public methods come in pairs: one opens its own helper, the other takes the caller's
 * helper so several steps can share one connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Data;
using ZALRELIN.Common.Data;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Mono.Data.Sqlite;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Each instance is bound to one database path pair, one OS version and one album-category
    /// filter, all fixed at construction.
    /// </summary>
    public class PhotoDao : IPhotoDao
    {
        private const string SQL_COUNT_BY_ASSET_TYPE = "select count(*) as count from [ZGENERICASSET] where [ZSAVEDASSETTYPE] = @assettype";
        private const string SQL_SIZE_BY_ASSET_TYPE = "select sum(ZORIGINALFILESIZE) as size from [ZADDITIONALASSETATTRIBUTES] left join [ZGENERICASSET] where [ZGENERICASSET].[ZSAVEDASSETTYPE] = @assettype";
        /// <summary>
        /// Sums the original file size over every additional-attributes row, whatever asset it
        /// belongs to.
        /// </summary>
        private const string SQL_SIZE_ALL = "select sum(ZORIGINALFILESIZE) as size from [ZADDITIONALASSETATTRIBUTES] ";
        /// <summary>
        /// Album column list: Z_PK becomes id, ZKIND becomes kind, ZCACHEDCOUNT becomes photocount,
        /// and so on. These aliases are the names the album row mapper reads.
        /// </summary>
        private const string SQL_ALBUM_COLUMNS = "select [Z_PK] as [id] ,[ZKIND] as [kind],[ZCACHEDCOUNT] as [photocount],[ZTITLE] as [title],  [ZKEYASSET] as [keyphoto], [ZUUID] as [uid] ";
        private const string SQL_ALL_ALBUMS = "select [Z_PK] as [id] ,[ZKIND] as [kind],[ZCACHEDCOUNT] as [photocount],[ZTITLE] as [title],  [ZKEYASSET] as [keyphoto], [ZUUID] as [uid] from [ZGENERICALBUM] ";
        private const string SQL_ALBUM_BY_ID = "select [Z_PK] as [id] ,[ZKIND] as [kind],[ZCACHEDCOUNT] as [photocount],[ZTITLE] as [title],  [ZKEYASSET] as [keyphoto], [ZUUID] as [uid] from [ZGENERICALBUM]  where [Z_PK] = @id  order by [ZUUID] ";
        private const string SQL_COUNT_BY_KIND = "select count(*) as count from [ZGENERICASSET] where [ZSAVEDASSETTYPE] = @kind";
        /// <summary>
        /// Photo column list joining the asset row with its additional attributes. Dates are passed
        /// through ROUND, so SQLite returns them as REAL, and the photo row mapper unboxes them as
        /// double.
        /// </summary>
        private const string SQL_PHOTO_COLUMNS = "select [ZGENERICASSET].[Z_PK] as [id], [ZKIND] as [kind], [ZDIRECTORY] as [dir],[ZFILENAME] as [filename], [ZTHUMBNAILINDEX] as [thumbnailindex], [ZADDITIONALASSETATTRIBUTES].[ZDURATION] as [duration] ,ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated],ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed],  [ZSAVEDASSETTYPE] as [savedassetype], [ZUUID] as [uid], [ZCOMPLETE] as [complete], [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] ";
        /// <summary>
        /// Same columns as the list above, except that duration is read from the asset table
        /// instead of the additional-attributes table.
        /// </summary>
        private const string SQL_PHOTO_COLUMNS_ASSET_DURATION = "select [ZGENERICASSET].[Z_PK] as [id], [ZKIND] as [kind], [ZGENERICASSET].[ZDURATION] as [duration] ,[ZDIRECTORY] as [dir],[ZFILENAME] as [filename], [ZTHUMBNAILINDEX] as [thumbnailindex], ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated],ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed],  [ZSAVEDASSETTYPE] as [savedassetype], [ZUUID] as [uid], [ZCOMPLETE] as [complete], [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] ";
        /// <summary>
        /// Left join, so an asset with no additional-attributes row still appears, with a null
        /// duration and size.
        /// </summary>
        private const string SQL_PHOTO_FROM = "from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET]";
        private const string SQL_INSERT_ASSET = "insert into [ZGENERICASSET] ([Z_PK], [ZSAVEDASSETTYPE], [ZKIND], [ZTHUMBNAILINDEX], [ZMODIFICATIONDATE], [ZDATECREATED], [ZSORTTOKEN], [ZCOMPLETE],  [ZUUID]) values (@id, @savedassetype, @kind, @thumbnailindex, @modifydate, @createdate, @sorttoken, @complete, @uid)";
        private const string SQL_INSERT_ALBUM = "insert into [ZGENERICALBUM] ([Z_PK],[ZKIND],[ZCACHEDCOUNT],[ZTITLE],[ZUUID]) values (@id, @kind, @photocount, @title, @uid )";
        /// <summary>
        /// The link between albums and assets lives in a table whose name depends on the OS
        /// version: Z_6ASSETS for 5, Z_8ASSETS for 6 and Z_11ASSETS for 7.
        /// </summary>
        private const string SQL_INSERT_ALBUM_ASSET_V5 = "insert into [Z_6ASSETS] ([Z_6ALBUMS],[Z_11ASSETS]) values (@albumid, @photoid)";
        private const string SQL_INSERT_ALBUM_ASSET_V6 = "insert into [Z_8ASSETS] ([Z_8ALBUMS],[Z_14ASSETS]) values (@albumid, @photoid)";
        private const string SQL_INSERT_ALBUM_ASSET_V7 = "insert into [Z_11ASSETS] ([Z_11ALBUMS],[Z_17ASSETS]) values (@albumid, @photoid)";
        /// <summary>
        /// Template for other versions: {0} takes the album relation number and {1} the asset
        /// relation number. For example, 12 and 20 give Z_12ASSETS with columns Z_12ALBUMS and
        /// Z_20ASSETS.
        /// </summary>
        private const string SQL_INSERT_ALBUM_ASSET_VN = "insert into [Z_{0}ASSETS] ([Z_{0}ALBUMS],[Z_{1}ASSETS]) values (@albumid, @photoid)";
        private const string SQL_DELETE_ASSET = "delete from [ZGENERICASSET] where [Z_PK] = @id";
        /// <summary>
        /// Removes every album link of one asset, whichever albums it belongs to.
        /// </summary>
        private const string SQL_DELETE_ALBUM_ASSETS_V5 = "delete from [Z_6ASSETS] where [Z_6ASSETS].[Z_11ASSETS] = @id";
        private const string SQL_DELETE_ALBUM_ASSETS_V6 = "delete from [Z_8ASSETS] where [Z_8ASSETS].[Z_14ASSETS] = @id";
        private const string SQL_DELETE_ALBUM_ASSETS_V7 = "delete from [Z_11ASSETS] where [Z_11ASSETS].[Z_17ASSETS] = @id";
        private const string SQL_DELETE_ALBUM_ASSETS_VN = "delete from [Z_{0}ASSETS] where [Z_{0}ASSETS].[Z_{1}ASSETS] = @id";
        /// <summary>
        /// Removes one specific asset-to-album link, matched on both ids.
        /// </summary>
        private const string SQL_DELETE_ALBUM_ASSET_V5 = "delete from [Z_6ASSETS] where [Z_6ASSETS].[Z_11ASSETS] = @photoid and [Z_6ASSETS].[Z_6ALBUMS] = @albumid";
        private const string SQL_DELETE_ALBUM_ASSET_V6 = "delete from [Z_8ASSETS] where [Z_8ASSETS].[Z_14ASSETS] = @photoid and [Z_8ASSETS].[Z_8ALBUMS] = @albumid";
        private const string SQL_DELETE_ALBUM_ASSET_V7 = "delete from [Z_11ASSETS] where [Z_11ASSETS].[Z_17ASSETS] = @photoid and [Z_11ASSETS].[Z_11ALBUMS] = @albumid";
        private const string SQL_DELETE_ALBUM_ASSET_VN = "delete from [Z_{0}ASSETS] where [Z_{0}ASSETS].[Z_{1}ASSETS] = @photoid and [Z_{0}ASSETS].[Z_{0}ALBUMS] = @albumid";
        private const string SQL_DELETE_ALBUM = "delete from [ZGENERICALBUM] where [ZGENERICALBUM].[Z_PK] = @id";
        private const string SQL_ALBUM_BY_UUID = "select [Z_PK] as [id] ,[ZKIND] as [kind],[ZCACHEDCOUNT] as [photocount],[ZTITLE] as [title],  [ZKEYASSET] as [keyphoto], [ZUUID] as [uid] from [ZGENERICALBUM]  where [ZUUID] = @id  order by [ZUUID] ";
        /// <summary>
        /// Z_PRIMARYKEY holds one row per entity, with its entity number, name, highest id used so
        /// far (Z_MAX) and Z_SUPER value.
        /// </summary>
        private const string SQL_ALL_PRIMARY_KEYS = "select [Z_PRIMARYKEY].[Z_ENT] as id, [Z_PRIMARYKEY].[Z_NAME] as name, [Z_PRIMARYKEY].[Z_MAX] as max,[Z_PRIMARYKEY].[Z_SUPER] as super  from [Z_PRIMARYKEY] ";
        private const string SQL_PRIMARY_KEY_BY_NAME = "select [Z_PRIMARYKEY].[Z_ENT] as id, [Z_PRIMARYKEY].[Z_NAME] as name, [Z_PRIMARYKEY].[Z_MAX] as max,[Z_PRIMARYKEY].[Z_SUPER] as super  from [Z_PRIMARYKEY] where [Z_PRIMARYKEY].[Z_NAME] = @name";
        private const string SQL_UPDATE_PRIMARY_KEY = "update [Z_PRIMARYKEY] set [Z_NAME] = @name,[Z_MAX] = @max, [Z_SUPER] = @super where [Z_PRIMARYKEY].[Z_ENT] = @id";
        /// <summary>
        /// SQLite returns the bare columns from the row that holds the max() value, so this gives
        /// the whole album row with the largest uuid among albums of the given kind.
        /// </summary>
        private const string SQL_ALBUM_MAX_UUID_BY_KIND = "select [Z_PK] as [id] ,[ZKIND] as [kind],[ZCACHEDCOUNT] as [photocount],[ZTITLE] as [title],  [ZKEYASSET] as [keyphoto], [ZUUID] as [uid] , max([ZUUID]) from [ZGENERICALBUM] where [ZGENERICALBUM].[ZKIND] = @kind";
        private const string SQL_ALBUM_MAX_ID = "select [Z_PK] as [id] ,[ZKIND] as [kind],[ZCACHEDCOUNT] as [photocount],[ZTITLE] as [title],  [ZKEYASSET] as [keyphoto], [ZUUID] as [uid] , max([Z_PK]) from [ZGENERICALBUM]";
        private const string SQL_UPDATE_ASSET_COMPLETE = "update  [ZGENERICASSET] set [ZCOMPLETE] = @complete  where [ZGENERICASSET].[Z_PK] = @id";
        private const string SQL_UPDATE_ALBUM_TITLE = "update  [ZGENERICALBUM] set [ZTITLE] = @title  where [ZGENERICALBUM].[Z_PK] = @id";
        private const string SQL_DELETE_ADDITIONAL_ATTRIBUTES = "DELETE FROM ZADDITIONALASSETATTRIBUTES WHERE ZASSET = @photoId";
        private const string SQL_DELETE_ASSET_BY_PHOTO_ID = "DELETE FROM ZGENERICASSET WHERE Z_PK = @photoId";
        /// <summary>
        /// Lists the albums that contain a given asset, under the alias albumId, which is the
        /// column DeletePhoto reads.
        /// </summary>
        private const string SQL_SELECT_ALBUM_ID_V5 = "SELECT Z_6ALBUMS as albumId FROM Z_6ASSETS WHERE Z_11ASSETS = @photoId";
        private const string SQL_SELECT_ALBUM_ID_V6 = "SELECT Z_8ALBUMS as albumId FROM Z_8ASSETS WHERE Z_14ASSETS = @photoId";
        private const string SQL_SELECT_ALBUM_ID_V7 = "SELECT Z_11ALBUMS as albumId FROM Z_11ASSETS WHERE Z_17ASSETS = @photoId";
        private const string SQL_SELECT_ALBUM_ID_VN = "SELECT Z_{0}ALBUMS as albumId FROM Z_{0}ASSETS WHERE Z_{1}ASSETS = @photoId";
        /// <summary>
        /// Decrements both the total cached count and the photo-specific count. The video variant
        /// below decrements the video count instead.
        /// </summary>
        private const string SQL_DECREASE_PHOTO_COUNT = "UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT-1, ZCACHEDPHOTOSCOUNT = ZCACHEDPHOTOSCOUNT-1 WHERE Z_PK = @albumId";
        private const string SQL_DECREASE_VIDEO_COUNT = "UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT-1, ZCACHEDVIDEOSCOUNT = ZCACHEDVIDEOSCOUNT-1 WHERE Z_PK = @albumId";
        private const string SQL_REMOVE_PHOTO_ALBUMS_V5 = "DELETE FROM Z_6ASSETS WHERE Z_11ASSETS = @photoId";
        private const string SQL_REMOVE_PHOTO_ALBUMS_V6 = "DELETE FROM Z_8ASSETS WHERE Z_14ASSETS = @photoId";
        private const string SQL_REMOVE_PHOTO_ALBUMS_V7 = "DELETE FROM Z_11ASSETS WHERE Z_17ASSETS = @photoId";
        private const string SQL_REMOVE_PHOTO_ALBUMS_VN = "DELETE FROM Z_{0}ASSETS WHERE Z_{1}ASSETS = @photoId";
        /// <summary>
        /// The largest asset id still linked to an album, used to choose a replacement cover.
        /// </summary>
        private const string SQL_SELECT_LAST_COVER_V5 = "SELECT MAX(Z_11ASSETS) as coverId FROM Z_6ASSETS WHERE Z_6ALBUMS = @albumId";
        private const string SQL_SELECT_LAST_COVER_V6 = "SELECT MAX(Z_14ASSETS) as coverId FROM Z_8ASSETS WHERE Z_8ALBUMS = @albumId";
        private const string SQL_SELECT_LAST_COVER_V7 = "SELECT MAX(Z_17ASSETS) as coverId FROM Z_11ASSETS WHERE Z_11ALBUMS = @albumId";
        /// <summary>
        /// Unlike the other templates, {0} here is the asset relation number and {1} the album
        /// relation number.
        /// </summary>
        private const string SQL_SELECT_LAST_COVER_VN = "SELECT MAX(Z_{0}ASSETS) as coverId FROM Z_{1}ASSETS WHERE Z_{1}ALBUMS = @albumId";
        private const string SQL_UPDATE_ALBUM_COVER = "UPDATE ZGENERICALBUM SET ZKEYASSET = @coverId WHERE Z_PK = @albumId";
        private const string SQL_SELECT_ALBUM_COVER = "SELECT ZKEYASSET as coverId FROM ZGENERICALBUM WHERE Z_PK = @albumId";
        private const string SQL_DELETE_ALL_ADDITIONAL_ATTRIBUTES = "DELETE FROM ZADDITIONALASSETATTRIBUTES";
        private const string SQL_DELETE_ALL_ASSETS = "DELETE FROM ZGENERICASSET";
        private const string SQL_DELETE_ALL_ALBUM_ASSETS_V5 = "DELETE FROM Z_6ASSETS";
        private const string SQL_DELETE_ALL_ALBUM_ASSETS_V6 = "DELETE FROM Z_8ASSETS";
        private const string SQL_DELETE_ALL_ALBUM_ASSETS_V7 = "DELETE FROM Z_11ASSETS";
        private const string SQL_DELETE_ALL_ALBUM_ASSETS_VN = "DELETE FROM Z_{0}ASSETS";
        /// <summary>
        /// Zeroes every album's counters and key asset, matching an emptied asset table.
        /// </summary>
        private const string SQL_RESET_ALBUMS = "UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = 0, ZCACHEDVIDEOSCOUNT = 0, ZCACHEDPHOTOSCOUNT = 0, ZKEYASSET = 0 ";
        /// <summary>
        /// Z_SUPER of the Album entity; its value becomes the album relation number in the
        /// templates.
        /// </summary>
        private const string SQL_ALBUM_SUPER = "select Z_SUPER as super from Z_PRIMARYKEY where  Z_NAME = 'Album'";
        private const string SQL_FACE_ALBUM_SUPER = "select Z_SUPER as super from Z_PRIMARYKEY where  Z_NAME = 'FaceAlbum'";
        /// <summary>
        /// Z_SUPER of the Asset entity; its value becomes the asset relation number in the
        /// templates.
        /// </summary>
        private const string SQL_ASSET_SUPER = "select Z_SUPER as super from Z_PRIMARYKEY where  Z_NAME = 'Asset'";
        private const string SQL_METADATA_UUID = "select Z_UUID from Z_METADATA where Z_VERSION = 1";

        /// <summary>
        /// Path of the writable copy, which holds every write: album edits, deletes, inserts
        /// through caller helpers opened on it, and ClearPhotos.
        /// </summary>
        private string db_file_copy_path_;
        /// <summary>
        /// Path of the source database, which plain reads and the startup lookups use.
        /// </summary>
        private string db_file_path_;
        /// <summary>
        /// Only Major is consulted; it selects the version-specific statements throughout.
        /// </summary>
        private Version os_version_;
        /// <summary>
        /// Query prefix chosen in the constructor and prepended to every photo-listing statement.
        /// </summary>
        private string path_key_;
        /// <summary>
        /// Rebuilt on every GetMedia call from path_key_ and the resource fragments.
        /// </summary>
        private string mediaSql_;
        private string sql_get_album_photos_v5_;
        private string sql_get_album_photos_v6_;
        private string sql_get_album_photos_;
        private string sql_get_all_photos_;
        private string sql_get_stream_photos_;
        private string sql_get_all_stream_photos_;
        private string sql_get_photo_detail_;
        private string sql_get_photo_by_uuid_;
        private string sql_get_last_photo_;
        private string sql_get_last_album_;
        /// <summary>
        /// Checked before each row in GetMedia; set by SetCancel and cleared only by
        /// GetCameraPhotos.
        /// </summary>
        private bool bCanceled_;
        /// <summary>
        /// Besides holding the count, a nonzero value tells GetCountAndTotalOsVersion that the
        /// lookups are already done.
        /// </summary>
        private int ios_photo_count_;
        /// <summary>
        /// Z_SUPER of the Album entity. It stays 0 if the file is missing or the lookup fails.
        /// </summary>
        private int album_releation_integer_;
        /// <summary>
        /// Z_SUPER of the Asset entity. It stays 0 if the file is missing or the lookup fails.
        /// </summary>
        private int photo_releation_integer_;
        /// <summary>
        /// Uuid given to the first generated row when neither albums nor photos have one to
        /// increase.
        /// </summary>
        private readonly Guid GUID1 = new Guid(Resource1.ph001_FirstUuid);
        /// <summary>
        /// Fixed identity of the synthetic All Photos album, whose bytes are handed out as its
        /// UidData.
        /// </summary>
        private readonly Guid GUID_ALL_MEDIA = new Guid(Resource1.ph001_AllMediaUuid);

        /// <summary>
        /// osVersion is dereferenced immediately, so it must not be null. albumType filters which
        /// albums GetAlbums returns and which count GetPhotoCount asks for.
        /// </summary>
        public PhotoDao(string photoDBPath, string photoDBCopyPath, Version osVersion, AlbumCategory albumType)
        {
            db_file_path_ = photoDBPath;
            db_file_copy_path_ = photoDBCopyPath;
            os_version_ = osVersion;
            _albumType = albumType;


            // Major versions above 7 take one prefix; 7 and below take the other.
            if (osVersion.Major > 7)
            {
                path_key_ = Resource1.ph001_URLKey;
            }
            else
            {
                path_key_ = Resource1.ph001_URLKey_v7;
            }
            // The photo-listing statements are prefix plus resource text. The last-photo and
            // last-album statements get no prefix.
            sql_get_album_photos_v5_ = path_key_ + Resource1.ph001_GetAlbumPhotosV5Sql;
            sql_get_album_photos_v6_ = path_key_ + Resource1.ph001_GetAlbumPhotosV6Sql;
            sql_get_album_photos_ = path_key_ + Resource1.ph001_GetAlbumPhotosSql;
            sql_get_all_photos_ = path_key_ + Resource1.ph001_GetAllPhotosSql;
            sql_get_stream_photos_ = path_key_ + Resource1.ph001_GetStreamPhotosSql;
            sql_get_all_stream_photos_ = path_key_ + Resource1.ph001_GetAllStreamPhotosSql;
            sql_get_photo_detail_ = path_key_ + Resource1.ph001_GetPhotoDetailSql;
            sql_get_photo_by_uuid_ = path_key_ + Resource1.ph001_GetPhotoByUuidSql;
            sql_get_last_photo_ = Resource1.ph001_GetLastPhotoSql;
            sql_get_last_album_ = Resource1.ph001_GetLastAlbumSql;
            // Runs last so the relation numbers are loaded before any method formats a version
            // template with them.
            GetCountAndTotalOsVersion();
        }

        /// <summary>
        /// Skipped when the source file does not exist or the count was already loaded. Each lookup
        /// has its own try, so one failing query or unparsable value leaves only its own field
        /// unset.
        /// </summary>
        private void GetCountAndTotalOsVersion()
        {
            if (!File.Exists(db_file_path_))
                return;

            if (ios_photo_count_ != 0)
                return;

            using (SqliteHelper sqliteHelper = GetSqliteHelper(true))
            {
                object result = null;
                try
                {
                    // Reads the cached count of a single album row picked by primary key. A null
                    // result (no such row) leaves the count at 0.
                    result = sqliteHelper.ExecuteScalar(
                        "select SUM(ZCACHEDPHOTOCOUNT) as count from ZGENERICALBUM where Z_PK = 9");
                    if (result != null)
                    {
                        ios_photo_count_ = Int32.Parse(result.ToString());
                    }
                }
                catch
                {
                }

                try
                {
                    result = sqliteHelper.ExecuteScalar(SQL_ALBUM_SUPER);
                    if (result != null)
                    {
                        album_releation_integer_ = Int32.Parse(result.ToString());
                    }
                }
                catch
                {
                }

                try
                {
                    result = sqliteHelper.ExecuteScalar(SQL_ASSET_SUPER);
                    if (result != null)
                    {
                        photo_releation_integer_ = Int32.Parse(result.ToString());
                    }
                }
                catch
                {
                }
            }

        }

        private const int TYPE_ALL_MEDIA = -1;

        /// <summary>
        /// true opens the source database and false opens the writable copy. Dates are handled as
        /// ticks with unspecified kind. The caller owns and disposes the returned helper.
        /// </summary>
        public SqliteHelper GetSqliteHelper(bool isUseSrcDB)
        {
            if (isUseSrcDB)
            {
                return new SqliteHelper(db_file_path_, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified);
            }
            return new SqliteHelper(db_file_copy_path_, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified);
        }

        public bool GetPhotoCount(out int count)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(true))
            {
                bool ret = GetPhotoCount(out count, sqliteHelper);
                sqliteHelper.Close();
                return ret;
            }
        }

        private AlbumCategory _albumType;

        /// <summary>
        /// The bound asset type is 256 unless the filter is exactly Camera, which binds 3. A
        /// combined filter such as Camera|Library falls through to default and keeps 256. Returns
        /// false and leaves count at 0 when the query yields no row.
        /// </summary>
        public bool GetPhotoCount(out int count, SqliteHelper sqliteHelper)
        {
            count = 0;
            int maxMediaType = 256;
            switch (_albumType)
            {
                case AlbumCategory.Camera:
                    maxMediaType = 3;
                    break;
                case AlbumCategory.Library:
                    maxMediaType = 256;
                    break;
                default:
                    break;
            }

            DataTable table = sqliteHelper.ExecuteDataTable(Resource1.ph001_GetCountSql,
                                                new SqliteParameter[] 
                                                {
                                                    new SqliteParameter(Resource1.ph001_AssetType, maxMediaType)   
                                                });
            if (table.Rows.Count > 0)
            {
                count = Convert.ToInt32(table.Rows[0][Resource1.ph003_Count]);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any exception, including failure to open the source file, is logged to Trace and
        /// reported as false with size 0.
        /// </summary>
        public bool GetPhotoSize(out long size)
        {
            try
            {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(true))
            {
                bool ret = GetPhotoSize(out size, sqliteHelper);
                sqliteHelper.Close();
                return ret;
            }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Error getting photo size.\r\n" + exception.Message);
                size = 0;
                return false;
            }
        }

        /// <summary>
        /// A sum over no matching rows comes back as NULL, which arrives as DBNull and is reported
        /// as 0. The method returns true in every path that does not throw.
        /// </summary>
        public bool GetPhotoSize(out long size, SqliteHelper sqliteHelper)
        {
            size = 0;
            DataTable table = sqliteHelper.ExecuteDataTable(Resource1.ph001_GetAllPhotoSizeSql);
            if (table.Rows.Count > 0)
            {
                if (!(table.Rows[0][Resource1.ph003_Size] is DBNull))
                {
                    size = Convert.ToInt64(table.Rows[0][Resource1.ph003_Size]);
                }else
                {
                    size = 0;
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// The AlbumInfo5[] result is returned through the IAlbumInfo[] signature by array
        /// covariance.
        /// </summary>
        public IAlbumInfo[] GetAlbums()
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(true))
            {
                return GetAlbums(sqliteHelper);
            }
        }

        /// <summary>
        /// Only albums whose category bits all fall inside the filter survive. The final order is
        /// built by inserting at index 0: stream, then All Photos, then camera. For example, with
        /// library albums A and B, the result reads camera, All Photos, stream, A, B.
        /// </summary>
        public AlbumInfo5[] GetAlbums(SqliteHelper sqliteHelper)
        {
            DataTable table = sqliteHelper.ExecuteDataTable(Resource1.ph001_GetAllAlbumsSql);
            List<AlbumInfo5> result = new List<AlbumInfo5>();

            AlbumInfo5 cameraAlbum = null;
            AlbumInfo5 streamAlbum = null;
            foreach (DataRow row in table.Rows)
            {
                AlbumInfo5 album = GetAlbum(row);
                // The row mapper returns null for rows without an id column value; these are
                // skipped.
                if (album == null)
                    continue;

                if ((album.Category & _albumType) != album.Category)
                    continue;

                // Camera and stream albums are kept only when Real, with a localized title, and
                // only the last such row of each is kept. Virtual camera rows and categories
                // without a case here are dropped.
                switch (album.Category)
                {
                    case AlbumCategory.Camera:
                        if (album.Kind == AlbumKind.Real)
                        {
                            album.Title = WUL.Localization.ML.GetText("ID_CAMERA_ROLL", "Camera Roll");
                            cameraAlbum = album;
                        }
                        break;
                    case AlbumCategory.Stream:
                        if (album.Kind == AlbumKind.Real)
                        {
                            album.Title = WUL.Localization.ML.GetText("ID_PHOTO_STREAM", "Photo Stream");
                            streamAlbum = album;
                        }
                        break;
                    case AlbumCategory.Library:
                        result.Add(album);
                        break;
                }
            }

            if (streamAlbum != null)
            {
                result.Insert(0, streamAlbum);
            }

            // All Photos is added whenever the filter includes Library, even if no library album
            // row exists.
            if ((_albumType & AlbumCategory.Library) == AlbumCategory.Library)
            {
                AlbumInfo5 allMediaAlbum = GetAllMediaAlbum(sqliteHelper);
                result.Insert(0, allMediaAlbum);
            }

            if (cameraAlbum != null)
            {
                result.Insert(0, cameraAlbum);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Builds an album that has no database row: id -1, Library, Real, key asset -1, and a
        /// count from the count query bound with kind 256.
        /// </summary>
        private AlbumInfo5 GetAllMediaAlbum(SqliteHelper sqliteHelper)
        {
            string allMediaTitle = WUL.Localization.ML.GetText("ID_ALL_PHOTOS", "All Photos");
            int photoCount = 0;
            DataTable countTable = sqliteHelper.ExecuteDataTable(Resource1.ph001_GetAllMediaCountSql,
                                    new SqliteParameter[] 
                                    {
                                        new SqliteParameter(Resource1.ph001_Kind, 256)   
                                    });
            if (countTable.Rows.Count > 0)
            {
                DataRow countRow = countTable.Rows[0];
                photoCount = Convert.ToInt32(countRow[Resource1.ph003_Count]);
            }

            AlbumInfo5 allMedia = new AlbumInfo5(TYPE_ALL_MEDIA, AlbumCategory.Library, AlbumKind.Real, allMediaTitle, photoCount, -1, GUID_ALL_MEDIA.ToByteArray());
            return allMedia;
        }

        public AlbumInfo5 GetAlbum(int id)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(true))
            {
                return GetAlbum(id, sqliteHelper);
            }
        }

        /// <summary>
        /// Id -1 never reaches the database; it returns the synthetic All Photos album. An unknown
        /// id gives null.
        /// </summary>
        public AlbumInfo5 GetAlbum(int id, SqliteHelper sqliteHelper)
        {
            if (id == TYPE_ALL_MEDIA)
            {
                return GetAllMediaAlbum(sqliteHelper);
            }
            DataTable table = sqliteHelper.ExecuteDataTable(Resource1.ph001_GetAlbumSql,
                                  new SqliteParameter[]{
                                      new SqliteParameter(Resource1.ph001_Id, id)});

            if (table.Rows.Count > 0)
            {
                DataRow row = table.Rows[0];
                AlbumInfo5 album = GetAlbum(row);
                return album;
            }
            return null;
        }

        public AlbumInfo5 GetAlbum(byte[] id)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(true))
            {
                return GetAlbum(id, sqliteHelper);
            }
        }

        /// <summary>
        /// Looks the album up by its raw uuid bytes and maps the first row. Returns null when no
        /// row matches.
        /// </summary>
        public AlbumInfo5 GetAlbum(byte[] id, SqliteHelper sqliteHelper)
        {
            DataTable table = sqliteHelper.ExecuteDataTable(Resource1.ph001_GetAlbumByUUIDSql,
                new SqliteParameter[]{
                                      new SqliteParameter(Resource1.ph001_Id, id)});

            if (table.Rows.Count > 0)
            {
                DataRow row = table.Rows[0];
                return GetAlbum(row);
            }

            return null;
        }

        public bool EditAlbum(int albumId, string title)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(false))
            {
                return EditAlbum(albumId, title, sqliteHelper);
            }
        }

        /// <summary>
        /// For id -1 the existence check passes even though no row has that id, so the update
        /// matches nothing. Exceptions from the transaction are reported as false.
        /// </summary>
        public bool EditAlbum(int albumId, string title, SqliteHelper sqliteHelper)
        {
            if (!IsExistAlbum(sqliteHelper, albumId))
            {
                return false;
            }

            string[] sqls = new string[]{Resource1.ph001_UpdateAlbumSql};
            SqliteParameter[][] values = new SqliteParameter[][]
                        {
                            new SqliteParameter[]
                            {
                                new SqliteParameter(Resource1.ph001_Id,albumId),
                                new SqliteParameter(Resource1.ph001_Title,title),
                            }
                        };
            try
            {
                return sqliteHelper.ExecuteTransaction(sqls, values);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Link rows go first and the album row second, in one transaction, so no link is left
        /// pointing at a removed album. Each of the two statements gets its own parameter set
        /// carrying the same id.
        /// </summary>
        public bool DeleteAlbum(int albumId, SqliteHelper sqliteHelper)
        {
            if (!IsExistAlbum(sqliteHelper, albumId))
            {
                return false;
            }
            string[] sqls;
            if (os_version_.Major == 5)
            {
                sqls = new string[]{
                Resource1.ph001_DeleteAlbumAssetSql,
                Resource1.ph001_DeleteAlbumSql};
            }
            else if (os_version_.Major == 6)
            {
                sqls = new string[]{
                Resource1.ph001_DeleteAlbumAssetSv7Sql,
                Resource1.ph001_DeleteAlbumSql};
            }
            else if (os_version_.Major == 7)
            {
                sqls = new string[]{
                Resource1.ph001_DeleteAlbumAssetSv71Sql,
                Resource1.ph001_DeleteAlbumSql};
            }
            else
            {
                // Versions other than 5, 6 and 7 format the template with the album relation
                // number, then the asset relation number.
                string DeleteAlbumAssetSql = string.Format(Resource1.ph001_DeleteAlbumAssetSvNSql,
                    album_releation_integer_, photo_releation_integer_);
                sqls = new string[]{
                DeleteAlbumAssetSql,
                Resource1.ph001_DeleteAlbumSql};
            }

            SqliteParameter[][] values = new SqliteParameter[][]
                        {
                            new SqliteParameter[]
                            {
                                new SqliteParameter(Resource1.ph001_Id,albumId),
                            },
                            new SqliteParameter[]
                            {
                                new SqliteParameter(Resource1.ph001_Id,albumId),
                            }
                        };
            try
            {
                return sqliteHelper.ExecuteTransaction(sqls, values);
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteAlbum(int albumId)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(false))
            {
                return DeleteAlbum(albumId, sqliteHelper);
            }
        }

        /// <summary>
        /// Computes a uuid and an id, builds the AlbumInfo5 before inserting, then advances the
        /// Album counter in Z_PRIMARYKEY. The out album is set even when the insert fails.
        /// </summary>
        public bool AddAlbum(string title, out AlbumInfo5 album, SqliteHelper sqliteHelper)
        {
            int maxId = 0;
            Guid guid;
            // Must run on the same helper before the insert, so the new uuid is one step above
            // every uuid already stored there.
            GenerateUuid(sqliteHelper, out guid);

            PrimaryKey pk = GetPrimaryKeyByName("Album", sqliteHelper);

            DataTable table = sqliteHelper.ExecuteDataTable(sql_get_last_album_);
            if (pk != null)
            {
                // The new id is one above the stored maximum: a Z_MAX of 42 gives 43. A missing
                // counter row or a stored -1 leaves 0, which becomes 1 below.
                maxId = pk.max + 1;
            }

            if (maxId == 0)
            {
                maxId = 1;
            }


            album = new AlbumInfo5(maxId, AlbumCategory.Library, AlbumKind.Virtual, title, 0, -1, guid.ToByteArray());
            // The constructor sets a Virtual library album; kind is then forced to the same 1550
            // that is written to the row.
            album.kind = 1550;


            string[] sqls = new string[] { Resource1.ph001_AddAlbumSql };
            // The zero is written with an object initializer because a literal 0 passed to the
            // two-argument constructor would bind to the DbType overload and set no value.
            SqliteParameter[][] values = new SqliteParameter[][] 
                        {
                            new SqliteParameter[]
                            {
                                new SqliteParameter(Resource1.ph001_Id,maxId),
                                new SqliteParameter(Resource1.ph008_Kind,1550),
                                new SqliteParameter(DbType.Int32) { ParameterName = Resource1.ph001_MediaType, Value = 0 },
                                new SqliteParameter(Resource1.ph001_Title,title),
                                new SqliteParameter(Resource1.ph008_Uuid,guid.ToByteArray()),
                            }
                        };

            try
            {
                bool ret = sqliteHelper.ExecuteTransaction(sqls, values);

                // The counter update runs after the insert's transaction and outside it, through
                // UpdatePrimaryKey on the same helper.
                pk.max = pk.max + 1;
                if (pk != null)
                {
                    UpdatePrimaryKey(pk, sqliteHelper);
                }
                return ret;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Like removal, version 8+ writes the link into the table named by the relation numbers
        /// read at startup.
        /// </summary>
        public bool AddPhotoToAlbum(int photoId, int albumId, SqliteHelper sqliteHelper)
        {
            // Both ids are checked on the caller's helper. An album id of -1 passes the album
            // check.
            if ((!IsExistAlbum(sqliteHelper, albumId)) || (!IsExistPhoto(sqliteHelper, photoId)))
            {
                return false;
            }

            // Only the link row is written here. The album's cached counts and key asset are left
            // as they are.
            string[] sqls = null;
            if (os_version_.Major == 5)
            {
                sqls = new string[]{
                    Resource1.ph001_AddAlbumAssetSql};
            }
            else if (os_version_.Major == 6)
            {
                sqls = new string[]{
                    Resource1.ph001_AddAlbumAssetSv7Sql};
            }
            else if (os_version_.Major == 7)
            {
                sqls = new string[]{
                    Resource1.ph001_AddAlbumAssetSv71Sql};
            }
            else
            {
                // The VN format produces, for relation numbers 12 and 20, an insert into
                // Z_12ASSETS with columns Z_12ALBUMS and Z_20ASSETS.
                sqls = new string[]{
                    string.Format(SQL_INSERT_ALBUM_ASSET_VN, album_releation_integer_, photo_releation_integer_)};
            }
            SqliteParameter[][] values = new SqliteParameter[][] 
                        {
                            new SqliteParameter[]
                            {
                                new SqliteParameter(Resource1.ph005_AlbumId,albumId),
                                new SqliteParameter(Resource1.ph005_PhotoId,photoId),
                            }
                        };

            try
            {
                bool ret = sqliteHelper.ExecuteTransaction(sqls, values);
                return ret;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes only the link matching both ids, leaving the photo and its other albums
        /// untouched. Returns false if either id is not found.
        /// </summary>
        public bool RemovePhotoFromAlbum(int photoId, int albumId, SqliteHelper sqliteHelper)
        {
            if ((!IsExistAlbum(sqliteHelper, albumId)) || (!IsExistPhoto(sqliteHelper, photoId)))
            {
                return false;
            }

            string[] sqls;
            if (os_version_.Major == 5)
            {
                sqls = new string[]{
                Resource1.ph001_DeleteAlbumAssetByPhotoIdSql};
            }
            else if (os_version_.Major == 6)
            {
                sqls = new string[]{
                Resource1.ph001_DeleteAlbumAssetByPhotoIdSv7Sql};
            }
            else if (os_version_.Major == 7)
            {
                sqls = new string[]{
                Resource1.ph001_DeleteAlbumAssetByPhotoIdSv71Sql};
            }
            else
            {
                // Versions other than 5, 6 and 7 format the template with the album relation
                // number, then the asset relation number.
                string DeleteAlbumAssetByPhotoIdSql = string.Format(Resource1.ph001_DeleteAlbumAssetByPhotoIdSvNSql,
                album_releation_integer_,
                photo_releation_integer_);

                sqls = new string[] { DeleteAlbumAssetByPhotoIdSql };
            }

            SqliteParameter[][] values = new SqliteParameter[][] 
                        {
                            new SqliteParameter[]
                            {
                                new SqliteParameter(Resource1.ph005_AlbumId,albumId),
                                new SqliteParameter(Resource1.ph005_PhotoId,photoId),
                            }
                        };

            try
            {
                return sqliteHelper.ExecuteTransaction(sqls, values);;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The id comes from IOSUtils.GenerateRandomIntId. The method always returns true.
        /// </summary>
        public bool CreateNewId(out int photoId)
        {
            photoId = IOSUtils.GenerateRandomIntId();
            return true;
        }


        /// <summary>
        /// The caller supplies id, for example from CreateNewId. Creation, modification and
        /// sort-token dates all share one value converted from the current local time.
        /// </summary>
        public bool AddPhoto(int id, out PhotoInfo5 photo, SqliteHelper sqliteHelper)
        {
            Guid guid;
            GenerateUuid(sqliteHelper, out guid);

            string[] sqls = new string[] { Resource1.ph001_AddPhoto }; 
            DateTime current_date = DateTime.Now;

            long date = IOSUtils.DateTimeTo2001(current_date);
            // Media type 256 is passed to the two-argument constructor as a non-literal int, so it
            // binds as a value. The zero values use the initializer form to avoid the DbType
            // overload.
            SqliteParameter[][] values = new SqliteParameter[][] 
                        {
                            new SqliteParameter[]
                            {
                                new SqliteParameter(Resource1.ph001_Id,id),
                                new SqliteParameter(Resource1.ph008_MediaType,256),
                                new SqliteParameter(DbType.Int32) { ParameterName = Resource1.ph008_ThumbnailIndex, Value = 0 },
                                new SqliteParameter(DbType.Int32) { ParameterName = Resource1.ph008_Kind, Value = 0 },
                                new SqliteParameter(DbType.Int32) { ParameterName = Resource1.ph008_Complete, Value = 0 },
                                new SqliteParameter(Resource1.ph008_ModifyDate,date),
                                new SqliteParameter(Resource1.ph008_CreateDate,date),
                                new SqliteParameter(Resource1.ph008_SortToken,date),
                                new SqliteParameter(Resource1.ph008_Uuid,guid.ToByteArray()),
                            }
                        };

            // photo is assigned before the try, so the out value exists even when the insert
            // fails. It has an empty title and path and Undefined category until read back.
            photo = new PhotoInfo5(id, String.Empty, String.Empty, guid.ToByteArray(), MediaCategoryType.Undefined, DateTime.Now, PhotoType.Image, 0, 0, DateTime.Now);

            try
            {
                bool ret = sqliteHelper.ExecuteTransaction(sqls, values);
                return ret;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The photo is looked up in the source database, but every change is made in the writable
        /// copy. All steps run on one helper in sequence, without a transaction. Any exception is
        /// logged and gives false.
        /// </summary>
        public bool DeletePhoto(int id)
        {

            // The category read here later decides which album counter is lowered.
            PhotoInfo5 photo_info = GetPhoto(id);
            if (photo_info == null)
                return false;

            try
            {
                using (SqliteHelper sqliteHelper = GetSqliteHelper(false))
                {
                    SqliteParameter[] parameters = new SqliteParameter[]{
                                            new SqliteParameter(Resource1.ph008_Id,id)};

                    // Remove the photoinfo
                    SqliteMethods.ExcuteSql(sqliteHelper, Resource1.ph008_Delete, parameters, true);
                    SqliteMethods.ExcuteSql(sqliteHelper, Resource1.ph008_DeleteAdditionalAttributes, parameters, true);

                    string sql_select_album = string.Empty;
                    string sql_remove_album = string.Empty;
                    string sql_select_last_cover = string.Empty;
                    // Majors 5, 6 and 7 use fixed statements. Any other major formats templates
                    // with the relation numbers, and the cover template takes the asset number
                    // first.
                    switch (os_version_.Major)
                    {
                        case 5:
                            sql_select_album = Resource1.ph008_SelectAlbumIdSv5;
                            sql_remove_album = Resource1.ph008_RemovePhotoAlbumsSv5;
                            sql_select_last_cover = Resource1.ph008_SelectLastCoverV5;
                            break;
                        case 6:
                            sql_select_album = Resource1.ph008_SelectAlbumIdSv6;
                            sql_remove_album = Resource1.ph008_RemovePhotoAlbumsSv6;
                            sql_select_last_cover = Resource1.ph008_SelectLastCoverV6;
                            break;
                        case 7:
                            sql_select_album = Resource1.ph008_SelectAlbumIdSv7;
                            sql_remove_album = Resource1.ph008_RemovePhotoAlbumsSv7;
                            sql_select_last_cover = Resource1.ph008_SelectLastCoverV7;
                            break;
                        default:
                            sql_select_album = string.Format(Resource1.ph008_SelectAlbumIdSvN, album_releation_integer_, photo_releation_integer_);
                            sql_remove_album = string.Format(Resource1.ph008_RemovePhotoAlbumsSvN, album_releation_integer_, photo_releation_integer_);
                            sql_select_last_cover = string.Format(Resource1.ph008_SelectLastCoverVN,
                                photo_releation_integer_, album_releation_integer_);
                            break;

                    }
                    List<int> album_ids = new List<int>();
                    // The album ids must be collected before the link rows are deleted below;
                    // afterwards the query would find none.
                    DataTable table_album_ids = sqliteHelper.ExecuteDataTable(sql_select_album, parameters);
                    if (table_album_ids != null)
                    {
                        if (table_album_ids.Rows.Count > 0)
                        {
                            foreach (DataRow row in table_album_ids.Rows)
                            {
                                album_ids.Add(Convert.ToInt32(row["albumId"]));
                            }
                        }
                    }

                    // Remove the photo from its albums
                    SqliteMethods.ExcuteSql(sqliteHelper, sql_remove_album, parameters, true);
                    foreach (int albumId in album_ids)
                    {
                        SqliteParameter[] new_parameter = new SqliteParameter[]{
                                            new SqliteParameter(Resource1.ph008_AlbumId,albumId)};

                        //Update cover and count field of photos' album
                        if (photo_info.Category != MediaCategoryType.Video)
                        {
                            SqliteMethods.ExcuteSql(sqliteHelper, Resource1.ph008_UpdateAlbumCoverAndPhotoCount, new_parameter, true);
                        }
                        else
                        {
                            SqliteMethods.ExcuteSql(sqliteHelper, Resource1.ph008_UpdateAlbumCoverAndVideoCount, new_parameter, true);
                        }

                        int album_key_asset = SqliteMethods.GetIntValue(sqliteHelper, Resource1.ph008_DeleteSelectKeyAsset,
                            new_parameter, Resource1.ph008_PhotoId, false);
                        // A new cover is chosen only when the deleted photo was the album's key
                        // asset. Example: an album linked to 101, 105 and 110 with key 110; after
                        // 110's link is gone the MAX query yields 105, which becomes the key.
                        if (album_key_asset == id)
                        {
                            //Update Very Last cover

                            int lastCoverId = SqliteMethods.GetIntValue(sqliteHelper, sql_select_last_cover,
                                new_parameter, Resource1.ph008_PhotoId, true);
                            SqliteParameter[] update_parameter = new SqliteParameter[]{
                                            new SqliteParameter(Resource1.ph008_AlbumId,albumId),
                                            new SqliteParameter(Resource1.ph008_CoverId,lastCoverId)};
                            SqliteMethods.ExcuteSql(sqliteHelper, Resource1.ph008_UpdateAlbumCoverId, update_parameter, false);
                        }
                    }
                    sqliteHelper.Close();
                    return true;
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine(e, true, "IOS Database error:Unable to delete photo.");
                return false;
            }
        }

        /// <summary>
        /// Empties additional attributes, assets and every album link in the copy, then resets the
        /// albums with the fourth statement. The order deletes dependent rows before their owners.
        /// Returns true unless an exception escapes.
        /// </summary>
        public bool ClearPhotos()
        {
            try
            {

                string DeleteAlbumAssetSql = string.Empty;

                switch (os_version_.Major)
                {
                    case 5:
                        DeleteAlbumAssetSql = Resource1.ph008_DeleteAlbumsSv5;
                        break;
                    case 6:
                        DeleteAlbumAssetSql = Resource1.ph008_DeleteAlbumsSv6;
                        break;
                    case 7:
                        DeleteAlbumAssetSql = Resource1.ph008_DeleteAlbumsSv7;
                        break;
                    default:
                        // Versions other than 5, 6 and 7 name the link table from the album
                        // relation number alone, as in Z_{0}ASSETS.
                        DeleteAlbumAssetSql = String.Format(Resource1.ph008_DeleteAlbumsSvN,
                            album_releation_integer_);

                        break;

                }

                string[] sqls = new string[]{
                    Resource1.ph008_DeleteAllAdditionalAttributes,
                    Resource1.ph008_DeleteAllAsset,
                    DeleteAlbumAssetSql,
                    Resource1.ph008_ClearAlbum
                };

                bool ret = ExceSql(sqls);

                // The same four statements run once more, through a SqliteHelper on the copy,
                // after ExceSql has run them.
                using (SqliteHelper sqliteHelper = GetSqliteHelper(false))
                {
                    foreach (string Sql in sqls)
                    {
                        DataTable tableObj = sqliteHelper.ExecuteQuery(Sql);
                    }
                    sqliteHelper.Close();
                }

                Loger.WriteLine("ClearPhotos OK", LogerLevel.Error);

                return  true;
            }
            catch (Exception e)
            {
                Loger.WriteLine(e, true, "IOS Database error:Unable to delete photo.");
                return false;
            }
        }

        /// <summary>
        /// A null or empty list returns true without opening the database. Statements run in order
        /// on one connection to the copy. The first exception is logged with its stack trace, skips
        /// the rest and gives false. The connection is closed in finally whether or not opening
        /// succeeded.
        /// </summary>
        private bool ExceSql(string[] sqls)
        {
            bool bRet = true;
            try
            {
                if (sqls == null)
                {
                    return bRet;
                }
                if (sqls.Length <= 0)
                {
                    return bRet;
                }
                SqliteConnection conn = null;

                try
                {
                    // Uses the SQLiteHelper class, a different type from the SqliteHelper
                    // instances used elsewhere.
                    bRet = SQLiteHelper.OpenSQLite(db_file_copy_path_, out  conn);
                    if (bRet)
                    {
                        foreach (string sql in sqls)
                        {
                            SQLiteHelper.ExceSQLite(conn, sql);
                        }
                    }
                }
                catch (Exception e)
                {
                    Loger.WriteLine("ExcuteSql" + e.StackTrace, LogerLevel.Error);
                    bRet = false;
                }
                finally
                {
                    SQLiteHelper.CloseSQLite(conn);
                }
            }
            catch (Exception ex)
            {

                Loger.WriteLine("ExcuteSql" + ex.StackTrace, LogerLevel.Error);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Id -1 counts as existing without a query. Other ids exist when the album-by-id query
        /// returns a row on the given helper.
        /// </summary>
        private bool IsExistAlbum(SqliteHelper sqliteHelper, int albumId)
        {
            if (albumId == TYPE_ALL_MEDIA)
            {
                return true;
            }
            DataTable table = sqliteHelper.ExecuteDataTable(Resource1.ph001_GetAlbumSql,
                                  new SqliteParameter[]{
                                      new SqliteParameter(Resource1.ph001_Id, albumId)});
            if (table.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Existence is tested with the full photo-detail query, so a photo must have a row that
        /// this query returns.
        /// </summary>
        private bool IsExistPhoto(SqliteHelper sqliteHelper, int photoId)
        {
            DataTable table = sqliteHelper.ExecuteDataTable(sql_get_photo_detail_,
                                  new SqliteParameter[]{
                                      new SqliteParameter(Resource1.ph001_Id, photoId)});

            if (table.Rows.Count > 0)
            {
                return true;
            }

            return false;
        }

        public PhotoInfo5[] GetPhotos(int albumId)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(true))
            {
                return GetPhotos(albumId, sqliteHelper);
            }
        }

        /// <summary>
        /// Id -1 lists every photo. Otherwise versions 5 and 6 have their own queries and every
        /// other version uses the generic one. A FormatException or SqliteException leaves the
        /// table null and yields an empty array. Other exceptions propagate to the caller.
        /// </summary>
        public PhotoInfo5[] GetPhotos(int albumId, SqliteHelper sqliteHelper)
        {
            DataTable table = null;
            try
            {
                if (albumId == TYPE_ALL_MEDIA)
                {
                    table = sqliteHelper.ExecuteDataTable(sql_get_all_photos_);
                }
                else if (os_version_.Major == 5)
                {
                    table = sqliteHelper.ExecuteDataTable(sql_get_album_photos_v5_,
                                          new SqliteParameter[] 
                                    {
                                        new SqliteParameter(Resource1.ph003_Id,albumId)   
                                    }
                        );
                }
                else if (os_version_.Major == 6)
                {
                    table = sqliteHelper.ExecuteDataTable(sql_get_album_photos_v6_,
                                          new SqliteParameter[] 
                                    {
                                        new SqliteParameter(Resource1.ph003_Id,albumId)   
                                    }
                        );
                }
                else
                {
                    table = sqliteHelper.ExecuteDataTable(sql_get_album_photos_,
                                          new SqliteParameter[] 
                                    {
                                        new SqliteParameter(Resource1.ph003_Id,albumId)   
                                    }
                        );
                }
            }
            catch (FormatException e)
            {
                Loger.WriteLine(String.Format("IOS Database error:{0}", e), LogerLevel.Warn);
            }
            catch (SqliteException e)
            {
                Loger.WriteLine(String.Format("IOS Database error:{0}", e), LogerLevel.Warn);
                table = null;
            }

            List<PhotoInfo5> result = new List<PhotoInfo5>();
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    // Rows the mapper rejects, such as those with neither directory nor file name,
                    // are left out.
                    PhotoInfo5 photo = GetPhoto(row);
                    if (photo != null)
                    {
                        result.Add(photo);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Stream lists all stream photos without a parameter. Any other asset type is bound as its
        /// int value to the filtered stream query. Every exception is logged and gives an empty
        /// array.
        /// </summary>
        public PhotoInfo5[] GetPhotos(AssetType assetType)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(true))
            {
                List<PhotoInfo5> result = new List<PhotoInfo5>();
                DataTable table = null;
                try
                {
                    if (assetType == AssetType.Stream)
                    {
                        table = sqliteHelper.ExecuteDataTable(sql_get_all_stream_photos_);
                    }
                    else
                    {
                        table = sqliteHelper.ExecuteDataTable(sql_get_stream_photos_,
                                              new SqliteParameter[] 
                                    {
                                        new SqliteParameter(Resource1.ph003_AssetType,(int)assetType)   
                                    });
                    }
                }
                catch (FormatException e)
                {
                    Loger.WriteLine(String.Format("IOS Database error:{0}", e), LogerLevel.Warn);
                }
                catch (SqliteException e)
                {
                    Loger.WriteLine(String.Format("IOS Database error:{0}", e), LogerLevel.Warn);
                    table = null;
                }
                catch (Exception e)
                {
                    Loger.WriteLine("Error GetPhotos(AssetType assetType): " + e.Message, LogerLevel.Error);
                    table = null;
                }

                if (table != null)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        PhotoInfo5 photo = GetPhoto(row);
                        if (photo != null)
                        {
                            result.Add(photo);
                        }
                    }
                }
                sqliteHelper.Close();
                return result.ToArray();
            }
        }

        /// <summary>
        /// Clears any earlier cancel before listing, so only a SetCancel made during this call
        /// stops it.
        /// </summary>
        public PhotoInfo5[] GetCameraPhotos()
        {
            bCanceled_ = false;
            return GetMedia(true);
        }

        /// <summary>
        /// Does not clear the cancel flag, so a cancel left set earlier stops the listing before
        /// its first row.
        /// </summary>
        public PhotoInfo5[] GetAllPhotos()
        {
            return GetMedia(false);
        }

        public string GetdbRebuildUuid()
        {
            return GetuuidFromMetadataTable();
        }

        /// <summary>
        /// Reads a single field from the metadata table of the source database.
        /// </summary>
        private string GetuuidFromMetadataTable()
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(true))
            {
                return sqliteHelper.ExecuteGetField(Resource1.ph008_uuidFromMetaTable);
            }
        }
        /// <summary>
        /// Read by GetMedia before each row it maps.
        /// </summary>
        public void SetCancel(bool bRet)
        {
            bCanceled_ = bRet;
        }

        /// <summary>
        /// The statement is the prefix, then the camera-only fragment when asked, then the
        /// properties fragment. A failing query is logged and gives an empty array. A cancel
        /// returns the photos mapped so far.
        /// </summary>
        private PhotoInfo5[] GetMedia(bool isOnlyCamera)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(true))
            {

                List<PhotoInfo5> result = new List<PhotoInfo5>();
                DataTable table = null;
                try
                {
                    mediaSql_ = path_key_;
                    if (isOnlyCamera)
                    {
                        mediaSql_ += Resource1.ph001_GetCameraAssetsSql;
                    }
                    mediaSql_ += Resource1.ph001_GetGenericAssetPropertiesSql;
                    table = sqliteHelper.ExecuteDataTable(mediaSql_);
                }
                catch (Exception e)
                {
                    Loger.WriteLine("Error GetPhotos(AssetType assetType): " + e.Message, LogerLevel.Error);
                    table = null;
                }

                if (table != null)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        if (bCanceled_)
                        {
                            break;
                        }
                        PhotoInfo5 photo = GetPhoto(row);
                        if (photo != null)
                        {
                            result.Add(photo);
                        }
                    }
                }
                sqliteHelper.Close();
                return result.ToArray();
            }
        }

        public PhotoInfo5 GetPhoto(int id)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(true))
            {
                return GetPhoto(id, sqliteHelper);
            }
        }

        public PhotoInfo5 GetPhoto(byte[] id)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper(true))
            {
                return GetPhoto(id, sqliteHelper);
            }
        }

        /// <summary>
        /// Two levels of catch: FormatException and SqliteException from the query are logged and
        /// give null. Any other exception, including one from mapping the first row, is logged at
        /// Error and also gives null.
        /// </summary>
        public PhotoInfo5 GetPhoto(int id, SqliteHelper sqliteHelper)
        {
            DataTable table = null;
            try
            {
                try
                {
                    table = sqliteHelper.ExecuteDataTable(sql_get_photo_detail_,
                                              new SqliteParameter[] 
                                    {
                                        new SqliteParameter(Resource1.ph001_Id,id)   
                                    });
                }
                catch (FormatException e)
                {
                    Loger.WriteLine(String.Format("IOS Database error:{0}", e), LogerLevel.Warn);
                }
                catch (SqliteException e)
                {
                    Loger.WriteLine(String.Format("IOS Database error:{0}", e), LogerLevel.Warn);
                    table = null;
                }

                if (table != null)
                {
                    if (table.Rows.Count > 0)
                    {
                        DataRow row = table.Rows[0];
                        return GetPhoto(row);
                    }
                }

            }
            catch (Exception e)
            {
                Loger.WriteLine("IOS Database error:" + e.Message, LogerLevel.Error);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Looks up by raw uuid bytes and maps only the first row. Every failure is written to
        /// Trace and gives null.
        /// </summary>
        public PhotoInfo5 GetPhoto(byte[] id, SqliteHelper sqliteHelper)
        {
            try
            {
                DataTable table = null;
                try
                {
                    table = sqliteHelper.ExecuteDataTable(sql_get_photo_by_uuid_,
                                              new SqliteParameter[] 
                                    {
                                        new SqliteParameter(Resource1.ph001_Id,id)   
                                    });
                }
                catch (FormatException e)
                {
                    Loger.WriteLine(String.Format("IOS Database error:{0}", e), LogerLevel.Warn);
                }
                catch (SqliteException e)
                {
                    Loger.WriteLine(String.Format("IOS Database error:{0}", e), LogerLevel.Warn);
                    table = null;
                }

                if (table != null)
                {
                    if (table.Rows.Count > 0)
                    {
                        DataRow row = table.Rows[0];
                        return GetPhoto(row);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("IOS Database error:" + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns the first Z_PRIMARYKEY row with that name, or null when there is none.
        /// </summary>
        public PrimaryKey GetPrimaryKeyByName(string name, SqliteHelper sqliteHelper)
        {
            DataTable table = sqliteHelper.ExecuteDataTable(Resource1.ph006_GetPrimaryKey,
                                  new SqliteParameter[]{
                                      new SqliteParameter(Resource1.ph006_Name,name)});
            if (table.Rows.Count > 0)
            {
                DataRow row = table.Rows[0];
                PrimaryKey pk = GetPrimaryKey(row);
                return pk;
            }
            return null;
        }

        /// <summary>
        /// Rewrites name, max and super of the row matching key.id. Returns true when at least one
        /// row changed.
        /// </summary>
        private bool UpdatePrimaryKey(PrimaryKey key, SqliteHelper sqliteHelper)
        {
            int count = sqliteHelper.ExecuteNonQuery(Resource1.ph006_UpdatePrimarykey,
                              new SqliteParameter[]{
                                      new SqliteParameter(Resource1.ph003_Id,key.id),
                                      new SqliteParameter(Resource1.ph006_Name,key.name),
                                      new SqliteParameter(Resource1.ph006_Max,key.max),
                                      new SqliteParameter(Resource1.ph006_Super,key.super)});
            return count > 0;
        }

        /// <summary>
        /// Starts from the largest uuid among albums of kind 1550. The last photo's uuid replaces
        /// it when there is none yet or when IOSUtils.CompareGuid(photo, current) returns true.
        /// With neither, GUID1 is used; otherwise IOSUtils.IncreaseGuid steps the chosen bytes.
        /// </summary>
        private void GenerateUuid(SqliteHelper sqliteHelper, out Guid guid)
        {
            byte[] maxUuid = null;
            DataTable table = sqliteHelper.ExecuteDataTable(Resource1.ph007_GetAdditionalAttributesWithMaxUUID,
                                  new SqliteParameter[] 
                                    {
                                        new SqliteParameter(Resource1.ph008_Kind,1550)   
                                    });
            if (table != null)
            {
                if (table.Rows.Count > 0)
                {

                    AlbumInfo5 album = null;
                    DataRow row = table.Rows[0];
                    // The album row mapper needs an id value; without one it returns null and the
                    // album uuid is not considered.
                    album = GetAlbum(row);
                    if (album != null)
                    {
                        maxUuid = album.UidData;
                    }
                }
            }

            try
            {
                table = sqliteHelper.ExecuteDataTable(sql_get_last_photo_);
            }
            catch (FormatException e)
            {
                Loger.WriteLine(String.Format("IOS Database error:{0}", e), LogerLevel.Warn);
            }

            if (table != null)
            {
                if (table.Rows.Count > 0)
                {
                    DataRow row = table.Rows[0];
                    PhotoInfo5 photo = GetPhoto(row);
                    if (photo != null)
                    {
                        if (maxUuid == null)
                        {
                            maxUuid = photo.UidData;
                        }
                        else if (maxUuid != null && IOSUtils.CompareGuid(photo.UidData, maxUuid))
                        {
                            maxUuid = photo.UidData;
                        }
                    }
                }
            }

            if (maxUuid == null)
            {
                guid = GUID1;
                return;
            }
            guid = IOSUtils.IncreaseGuid(maxUuid);
        }

        /// <summary>
        /// Returns null when the id column is absent (SafeGetInt's int.MinValue). Kinds 1550, 1551
        /// and 15 are Library Virtual, 2 is Camera Virtual and 1000 is Camera Real. Any other kind
        /// has category None and Virtual, and GetAlbums drops it. A missing key asset becomes -1.
        /// </summary>
        private AlbumInfo5 GetAlbum(DataRow row)
        {
            int id = IOSUtils.SafeGetInt(row, Resource1.ph003_Id);
            if (id == int.MinValue)
            {
                return null;
            }

            string title = IOSUtils.SafeGetStr(row, Resource1.ph003_Title);
            int kind = IOSUtils.SafeGetInt(row, Resource1.ph001_Kind);
            int count = IOSUtils.SafeGetInt(row, Resource1.ph001_Count);
            int keyAssetId = IOSUtils.SafeGetInt(row, Resource1.ph001_KeyAsset);
            byte[] uid = IOSUtils.SafeGetBuffer(row, Resource1.ph001_Uuid);
            AlbumKind actualKind = AlbumKind.Virtual;
            AlbumCategory category = AlbumCategory.Library;
            switch (kind)
            {
                case 1550:
                case 1551:
                case 15:
                    category = AlbumCategory.Library;
                    actualKind = AlbumKind.Virtual;
                    break;
                case 2:
                    category = AlbumCategory.Camera;
                    actualKind = AlbumKind.Virtual;
                    break;
                case 1000:
                    category = AlbumCategory.Camera;
                    actualKind = AlbumKind.Real;
                    break;
                default:
                    category = AlbumCategory.None;
                    break;
            }
            AlbumInfo5 album = new AlbumInfo5(id, category, actualKind, title, count, keyAssetId != int.MinValue ? keyAssetId : -1, uid);

            return album;
        }

        /// <summary>
        /// Maps one asset row. It returns null when the id is missing, when both directory and file
        /// name are empty, or when any step throws; the exception is logged. The title is the file
        /// name without extension, so IMG_0001.JPG gives IMG_0001, or the id as text when there is
        /// no file name.
        /// </summary>
        private PhotoInfo5 GetPhoto(DataRow row)
        {
            try
            {
                int id = IOSUtils.SafeGetInt(row, Resource1.ph003_Id);
                if (id == int.MinValue)
                {
                    return null;
                }

                int kind = IOSUtils.SafeGetInt(row, Resource1.ph001_Kind);
                string dir = IOSUtils.SafeGetStr(row, Resource1.ph003_Directory);
                string filename = IOSUtils.SafeGetStr(row, Resource1.ph003_Filename);

                if (string.IsNullOrEmpty(dir) && string.IsNullOrEmpty(filename))
                {
                    return null;
                }
                string title = id.ToString();
                if (!string.IsNullOrEmpty(filename))
                {
                    title = Path.GetFileNameWithoutExtension(filename);
                }

                int asset_kind = IOSUtils.SafeGetInt(row, Resource1.ph003_AssetKind);
                int thumbnail_index = IOSUtils.SafeGetInt(row, Resource1.ph003_ThumbnailIndex);
                double taken_date = IOSUtils.SafeGetDouble(row, Resource1.ph003_TakenDate);
                long size = IOSUtils.SafeGetLong(row, Resource1.ph003_Size);
                // A missing size becomes 0.
                size = (size != long.MinValue) ? size : 0;

                // A negative size is read as a 32-bit unsigned value, adding 2^32: -1 gives
                // 4294967295 and -2 gives 4294967294. Below -2^32 the sum is still negative, so
                // highByte (-1 - size) is used; -5000000000 gives 4999999999.
                if (size < 0)
                {
                    long highByte = -1 - size;
                    size = UInt32.MaxValue - highByte;
                    if (size < 0)
                    {
                        size = highByte;
                    }
                }
                object createObj = row[Resource1.ph008_DateCreated];
                DateTime createTime;
                if (createObj != null && createObj != DBNull.Value)
                {
                    // The unbox requires the column to hold a double; any other boxed type throws
                    // and the row becomes null. The long cast drops any fraction toward zero.
                    createTime = IOSUtils.DateTimeFrom2001((long)(double)createObj);
                }else
                {
                    createTime = DateTime.MinValue;
                }
                object modifyObj = row[Resource1.ph003_DateModified];
                DateTime modifyTime;
                if (modifyObj != null && modifyObj != DBNull.Value)
                {
                    modifyTime = IOSUtils.DateTimeFrom2001((long)(double)modifyObj);
                }
                else
                {
                    modifyTime = DateTime.MinValue;
                }
                byte[] uid = null;
                try
                {
                    uid = IOSUtils.SafeGetBuffer(row, Resource1.ph001_Uuid);
                }catch
                {
                    uid = null;
                }

                // Fallback when the column is not a byte buffer: the text is stripped of hyphens
                // and parsed two hex digits per byte, up to 16 bytes. "0A1B" gives 0x0A, 0x1B and
                // leaves the remaining bytes zero. An odd digit count or a bad digit throws, and
                // the row becomes null.
                if (uid == null){
                    uid = new byte[16];
                string uidStr = IOSUtils.SafeGetStr(row, Resource1.ph001_Uuid).Replace("-","");
                int s = 0, d = 0;
                while( s < uidStr.Length){
                    if( d >= 16){
                        break;
                    }
                    uid[d] = Convert.ToByte(uidStr.Substring(s,2),16);
                    s += 2 ;
                    d += 1;
                }
                }

                MediaCategoryType type = MediaCategoryType.Undefined;
                PhotoType subtype = PhotoType.Image;
                // Kind 1 marks a stream item. The video branch below may replace this subtype.
                if (kind == 1)
                {
                    subtype = PhotoType.StreamPhoto;
                }
                // Asset kinds 0 and 3 are images and 256 is Undefined. Every other value,
                // including a missing column's sentinel, is treated as video.
                switch (asset_kind)
                {
                    case 0:
                    case 3:
                        type = MediaCategoryType.Image;
                        break;
                    case 256:
                        type = MediaCategoryType.Undefined;
                        break;
                    default:
                        type = MediaCategoryType.Video;
                        // A stream video counts as StreamPhoto only when its taken date is
                        // nonzero; otherwise its subtype is Image.
                        if (kind == 1)
                        {
                            string ext = Path.GetExtension(filename);
                            if (taken_date != 0)
                            {
                                subtype = PhotoType.StreamPhoto;
                            }
                            else
                            {
                                subtype = PhotoType.Image;
                            }
                        }
                        break;
                }

                // The path is joined by IOSUtils.PathCombile. The thumbnail index is not a
                // constructor argument and is set afterwards.
                PhotoInfo5 photo = new PhotoInfo5(id, title, IOSUtils.PathCombile(dir, filename), uid, type, createTime, subtype, size, taken_date, modifyTime);
                photo.thumbnailindex = thumbnail_index;

                return photo;
            }
            catch (Exception e)
            {
                Loger.WriteLine("IOS Database error:" + e.Message, LogerLevel.Error);
            }
            return null;
        }
        /// <summary>
        /// Copies the four columns as read, without the int.MinValue absent-value check the row
        /// mappers above apply.
        /// </summary>
        private PrimaryKey GetPrimaryKey(DataRow row)
        {
            int id = IOSUtils.SafeGetInt(row, Resource1.ph003_Id);
            string name = IOSUtils.SafeGetStr(row, Resource1.ph006_Name);
            int super = IOSUtils.SafeGetInt(row, Resource1.ph006_Super);
            int max = IOSUtils.SafeGetInt(row, Resource1.ph006_Max);

            PrimaryKey pk = new PrimaryKey();
            pk.id = id;
            pk.max = max;
            pk.name = name;
            pk.super = super;
            return pk;
        }

        /// <summary>
        /// Exposes the writable copy's path, the file that the write methods change.
        /// </summary>
        public string DBPath
        {
            get { return db_file_copy_path_; }
        }

        /// <summary>
        /// Requires exactly 16 bytes and writes them in array order as uppercase hex, in 8-4-4-4-12
        /// groups. Bytes 00 11 22 … FF give 00112233-4455-6677-8899-AABBCCDDEEFF. Because the order
        /// is not rearranged, the text differs in its first three groups from new
        /// Guid(uid).ToString().
        /// </summary>
        public static string ConvertUid(byte[] uid)
        {
            if (uid == null)
            {
                throw new ArgumentNullException("UID cannot be null");
            }
            else if (uid.Length != 16)
            {
                throw new ArgumentException("Invalid avg.Length");
            }

            char[] hex = new char[uid.Length * 2];
            int i = 0;
            for (int j = 0; j < uid.Length * 2; j += 2)
            {
                byte b = uid[i++];
                // The high nibble comes first: byte 0xAB gives 'A' then 'B'.
                hex[j] = ToHexChar(b / 16);
                hex[j + 1] = ToHexChar(b % 16);
            }
            StringBuilder sb = new StringBuilder(new string(hex));
            // Hyphens are inserted from the right end first, so the earlier offsets 16, 12 and 8
            // still index the unshifted 32-digit string.
            sb.Insert(20, '-');
            sb.Insert(16, '-');
            sb.Insert(12, '-');
            sb.Insert(8, '-');
            return sb.ToString();
        }

        /// <summary>
        /// Maps 0–9 to '0'–'9' and 10–15 to 'A'–'F'; 11 gives 'B'.
        /// </summary>
        private static char ToHexChar(int value)
        {
            if (value < 10)
            {
                return (char)(value + '0');
            }

            return (char)(value - 10 + 'A');
        }
    }
}

/*
 * Reads and edits the photo database of an iOS device stored as an SQLite file: it counts and
 * sizes assets, lists albums and their photos, and adds or removes albums, photos and album links.
 * Each public operation has two overloads. One opens a fresh SqliteHelper through GetSqliteHelper
 * and disposes it. The other takes a helper from the caller, so several calls can share one
 * connection. Queries come back as DataTables and are turned into AlbumInfo5, PhotoInfo5 and
 * PrimaryKey objects by the parse methods at the end. Writes pick their album-link table from the
 * OS major version given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Mono.Data.Sqlite;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public class Photo5Dao : IPhotoDao
    {
        #region Constant

        /// <summary>
        /// Id of a pseudo-album that has no row in ZGENERICALBUM. GetAlbum, CheckAlbumExist and
        /// GetPhotos test for this value before querying and handle it without an album lookup.
        /// </summary>
        private const int LibraryAlbumId = -1;
        /// <summary>
        /// Uid handed out by CreateAlbumUid when neither an album row nor a photo row yields a uid
        /// to increase from.
        /// </summary>
        readonly Guid DefaultUid = new Guid("{00000000-0000-0000-0000-000000000065}");
        /// <summary>
        /// Fixed uid given to the synthetic library album built by getLibraryAlbumInfo, since that
        /// album has no ZUUID column to read.
        /// </summary>
        readonly Guid LibraryUid = new Guid("{00000000-0000-0000-0000-000000000064}");
        /// <summary>
        /// Flags mask set by the constructor. GetAlbums uses it to decide which album categories to
        /// return. GetPhotoCount and GetPhotoSize use it to choose the ZSAVEDASSETTYPE value they
        /// filter on.
        /// </summary>
        AlbumCategory m_albumCategory;

        /// <summary>
        /// Counts asset rows of one saved asset type. In SQLite, count(*) returns a single row even
        /// when nothing matches, so the caller normally sees one row.
        /// </summary>
        private const string SqlPhotoCount =
    "select count(*) as count from [ZGENERICASSET] where [ZSAVEDASSETTYPE] = @assettype";
        /// <summary>
        /// Adds up ZORIGINALFILESIZE for assets of one saved asset type. The join starts from the
        /// attributes table, so assets with no attributes row add nothing. When no row matches, sum
        /// yields NULL rather than 0.
        /// </summary>
        private const string SqlPhotoSize =
    "select sum(ZORIGINALFILESIZE) as size from [ZADDITIONALASSETATTRIBUTES] left join [ZGENERICASSET] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET] where [ZGENERICASSET].[ZSAVEDASSETTYPE] = @assettype";

        private const string SqlAlbumColumns =
            "select [Z_PK] as [id] " +
            ",[ZKIND] as [kind]" +
            ",[ZCACHEDCOUNT] as [photocount]" +
            ",[ZTITLE] as [title]" +
            ",  [ZKEYASSET] as [keyphoto]" +
            ", [ZUUID] as [uid] ";

        /// <summary>
        /// Reads every album row, with columns aliased to the names parseAlbumInfo expects (id,
        /// kind, photocount, title, keyphoto, uid).
        /// </summary>
        private const string SqlGetAlbums =
            "select [Z_PK] as [id] " +
            ",[ZKIND] as [kind]" +
            ",[ZCACHEDCOUNT] as [photocount]" +
            ",[ZTITLE] as [title]" +
            ",  [ZKEYASSET] as [keyphoto]" +
            ", [ZUUID] as [uid] " +
            "from [ZGENERICALBUM] ";

        /// <summary>
        /// Looks up one album by primary key. GetAlbum uses it to build the album, and
        /// CheckAlbumExist uses it only to test whether a row comes back.
        /// </summary>
        private const string SqlGetAlbumById =
            "select [Z_PK] as [id] " +
            ",[ZKIND] as [kind]" +
            ",[ZCACHEDCOUNT] as [photocount]" +
            ",[ZTITLE] as [title]" +
            ",  [ZKEYASSET] as [keyphoto]" +
            ", [ZUUID] as [uid] " +
            "from [ZGENERICALBUM] " +
             " where [Z_PK] = @id " +
            " order by [ZUUID] ";

        #region GetPhotos

        /// <summary>
        /// Counts assets by saved asset type. getLibraryAlbumInfo runs it with 256 to fill the
        /// photo count of the synthetic library album.
        /// </summary>
        private const string SqlAssetCountByKind = "select count(*) as count from [ZGENERICASSET] where [ZSAVEDASSETTYPE] = @kind";

        private const string SqlPhotoColumns =
            "select [ZGENERICASSET].[Z_PK] as [id]" +
            ", [ZKIND] as [kind]" +
            ", [ZDIRECTORY] as [dir]" +
            ",[ZFILENAME] as [filename]" +
            ", [ZTHUMBNAILINDEX] as [thumbnailindex]" +
            ", ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated]" +
            ",ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed]" +
            ",  [ZSAVEDASSETTYPE] as [savedassetype]" +
            ", [ZUUID] as [uid]" +
            ", [ZCOMPLETE] as [complete]" +
            ", [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] ";

        private const string SqlPhotoFrom =
            "from [ZGENERICASSET] " +
            "left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET]";


        private const string SqlGetAllPhotos =
            "select [ZGENERICASSET].[Z_PK] as [id]" +
            ", [ZKIND] as [kind]" +
            ", [ZDIRECTORY] as [dir]" +
            ",[ZFILENAME] as [filename]" +
            ", [ZTHUMBNAILINDEX] as [thumbnailindex]" +
            ", ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated]" +
            ",ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed]" +
            ",  [ZSAVEDASSETTYPE] as [savedassetype]" +
            ", [ZUUID] as [uid]" +
            ", [ZCOMPLETE] as [complete]" +
            ", [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] " +
            "from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET]";

        #endregion

        /// <summary>
        /// Inserts a bare asset row. Directory, filename and the attributes table are not written,
        /// so a new photo has no size and no path until something else fills them.
        /// </summary>
        private const string SqlInsertPhoto =
            "insert into [ZGENERICASSET] " +
            "([Z_PK], [ZSAVEDASSETTYPE], [ZKIND], [ZTHUMBNAILINDEX], [ZMODIFICATIONDATE], [ZDATECREATED], [ZSORTTOKEN], [ZCOMPLETE], " +
            " [ZUUID]) " +
            "values (@id, @savedassetype, @kind, @thumbnailindex, @modifydate, @createdate, @sorttoken, @complete, @uid)";

        /// <summary>
        /// Inserts an album row. ZKEYASSET is not set, so parseAlbumInfo later reads the key photo
        /// as missing and stores -1.
        /// </summary>
        private const string SqlInsertAlbum =
            "insert into [ZGENERICALBUM] " +
            "([Z_PK],[ZKIND],[ZCACHEDCOUNT],[ZTITLE],[ZUUID]) " +
            "values (@id, @kind, @photocount, @title, @uid )";

        #region Add Photo

        /// <summary>
        /// Link row between an album and an asset. The table and column names differ by OS major
        /// version. The 5, 6 and 7 variants target Z_6ASSETS, Z_8ASSETS and Z_11ASSETS, and the
        /// methods below choose among them with m_osVersion.Major.
        /// </summary>
        private const string SqlAddPhotoToAlbum5 =
            "insert into [Z_6ASSETS] ([Z_6ALBUMS],[Z_11ASSETS]) values (@albumid, @photoid)";

        private const string SqlAddPhotoToAlbum6 =
            "insert into [Z_8ASSETS] ([Z_8ALBUMS],[Z_14ASSETS]) values (@albumid, @photoid)";

        private const string SqlAddPhotoToAlbum7 =
            "insert into [Z_11ASSETS] ([Z_11ALBUMS],[Z_17ASSETS]) values (@albumid, @photoid)";

        #endregion

        /// <summary>
        /// Removes the asset row only. DeletePhoto runs one of the link deletes below first so that
        /// no album link points at the removed id.
        /// </summary>
        private const string SqlDeletePhoto =
            "delete from [ZGENERICASSET] where [Z_PK] = @id";

        /// <summary>
        /// Drops every album link that points at one asset. The variants follow the same
        /// per-version table choice as the add-link statements.
        /// </summary>
        private const string SqlDeletePhotoLinks5 =
            "delete from [Z_6ASSETS] where [Z_6ASSETS].[Z_11ASSETS] = @id";

        private const string SqlDeletePhotoLinks6 =
            "delete from [Z_8ASSETS] where [Z_8ASSETS].[Z_14ASSETS] = @id";

        private const string SqlDeletePhotoLinks7 =
            "delete from [Z_11ASSETS] where [Z_11ASSETS].[Z_17ASSETS] = @id";

        /// <summary>
        /// Drops the single link between a given asset and a given album. Both ids must match, so
        /// the photo's other album links stay in place.
        /// </summary>
        private const string SqlRemovePhotoFromAlbum5 =
            "delete from [Z_6ASSETS] where [Z_6ASSETS].[Z_11ASSETS] = @photoid and [Z_6ASSETS].[Z_6ALBUMS] = @albumid";

        private const string SqlRemovePhotoFromAlbum6 =
            "delete from [Z_8ASSETS] where [Z_8ASSETS].[Z_14ASSETS] = @photoid and [Z_8ASSETS].[Z_8ALBUMS] = @albumid";

        private const string SqlRemovePhotoFromAlbum7 =
            "delete from [Z_11ASSETS] where [Z_11ASSETS].[Z_17ASSETS] = @photoid and [Z_11ASSETS].[Z_11ALBUMS] = @albumid";

        /// <summary>
        /// Removes the album row. DeleteAlbum pairs it with one of the link deletes that follow,
        /// which run first.
        /// </summary>
        private const string SqlDeleteAlbum =
            "delete from [ZGENERICALBUM] where [ZGENERICALBUM].[Z_PK] = @id";

        /// <summary>
        /// Drops all links of one album, leaving the assets themselves in ZGENERICASSET.
        /// </summary>
        private const string SqlDeleteAlbumLinks5 =
            "delete from [Z_6ASSETS] where [Z_6ASSETS].[Z_6ALBUMS] = @id";

        private const string SqlDeleteAlbumLinks6 =
            "delete from [Z_8ASSETS] where [Z_8ASSETS].[Z_8ALBUMS] = @id";

        private const string SqlDeleteAlbumLinks7 =
            "delete from [Z_11ASSETS] where [Z_11ASSETS].[Z_11ALBUMS] = @id";

        /// <summary>
        /// Lists the photos of one album for the Z_6ASSETS layout, ordered by ZSORTTOKEN. The WHERE
        /// clause filters on the link table's album column, so assets with no link row are dropped
        /// and the left join acts like an inner join.
        /// </summary>
        private const string SqlGetAlbumPhotos5 =
            "select [ZGENERICASSET].[Z_PK] as [id]" +
            ", [ZKIND] as [kind]" +
            ", [ZDIRECTORY] as [dir]" +
            ",[ZFILENAME] as [filename]" +
            ", [ZTHUMBNAILINDEX] as [thumbnailindex]" +
            ", ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated]" +
            ",ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed]" +
            ",  [ZSAVEDASSETTYPE] as [savedassetype]" +
            ", [ZUUID] as [uid]" +
            ", [ZCOMPLETE] as [complete]" +
            ", [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] " +
            "from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET] left join [Z_6ASSETS] on [Z_6ASSETS].[Z_11ASSETS] = [ZGENERICASSET].[Z_PK] where [Z_6ASSETS].[Z_6ALBUMS] = @id order by [ZGENERICASSET].[ZSORTTOKEN] ASC ";

        private const string SqlGetAlbumPhotos6 =
            "select [ZGENERICASSET].[Z_PK] as [id]" +
            ", [ZKIND] as [kind]" +
            ", [ZDIRECTORY] as [dir]" +
            ",[ZFILENAME] as [filename]" +
            ", [ZTHUMBNAILINDEX] as [thumbnailindex]" +
            ", ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated]" +
            ",ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed]" +
            ",  [ZSAVEDASSETTYPE] as [savedassetype]" +
            ", [ZUUID] as [uid]" +
            ", [ZCOMPLETE] as [complete]" +
            ", [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] " +
            "from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET] left join [Z_8ASSETS] on [Z_8ASSETS].[Z_14ASSETS] = [ZGENERICASSET].[Z_PK] where [Z_8ASSETS].[Z_8ALBUMS] = @id order by [ZGENERICASSET].[ZSORTTOKEN] ASC ";

        private const string SqlGetAlbumPhotos7 =
            "select [ZGENERICASSET].[Z_PK] as [id]" +
            ", [ZKIND] as [kind]" +
            ", [ZDIRECTORY] as [dir]" +
            ",[ZFILENAME] as [filename]" +
            ", [ZTHUMBNAILINDEX] as [thumbnailindex]" +
            ", ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated]" +
            ",ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed]" +
            ",  [ZSAVEDASSETTYPE] as [savedassetype]" +
            ", [ZUUID] as [uid]" +
            ", [ZCOMPLETE] as [complete]" +
            ", [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] " +
            "from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET] left join [Z_11ASSETS] on [Z_11ASSETS].[Z_17ASSETS] = [ZGENERICASSET].[Z_PK] where [Z_11ASSETS].[Z_11ALBUMS] = @id order by [ZGENERICASSET].[ZSORTTOKEN] ASC ";

        /// <summary>
        /// Lists all assets whose ZSAVEDASSETTYPE is 256, ordered by sort token. GetPhotos uses it
        /// for the library pseudo-album instead of reading a link table.
        /// </summary>
        private const string SqlGetLibraryPhotos =
            "select [ZGENERICASSET].[Z_PK] as [id]" +
            ", [ZKIND] as [kind]" +
            ", [ZDIRECTORY] as [dir]" +
            ",[ZFILENAME] as [filename]" +
            ", [ZTHUMBNAILINDEX] as [thumbnailindex]" +
            ", ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated]" +
            ",ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed]" +
            ",  [ZSAVEDASSETTYPE] as [savedassetype]" +
            ", [ZUUID] as [uid]" +
            ", [ZCOMPLETE] as [complete]" +
            ", [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] " +
            "from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET] where [ZSAVEDASSETTYPE] = 256 order by [ZGENERICASSET].[ZSORTTOKEN] ASC";

        /// <summary>
        /// Lists assets of one saved asset type, ordered by uid. GetPhotos(AssetType, …) supplies
        /// the integer value of the enum.
        /// </summary>
        private const string SqlGetPhotosByAssetType =
            "select [ZGENERICASSET].[Z_PK] as [id]" +
            ", [ZKIND] as [kind]" +
            ", [ZDIRECTORY] as [dir]" +
            ",[ZFILENAME] as [filename]" +
            ", [ZTHUMBNAILINDEX] as [thumbnailindex]" +
            ", ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated]" +
            ",ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed]" +
            ",  [ZSAVEDASSETTYPE] as [savedassetype]" +
            ", [ZUUID] as [uid]" +
            ", [ZCOMPLETE] as [complete]" +
            ", [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] " +
            "from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET] where [ZSAVEDASSETTYPE] = @saveassettype order by [ZUUID] ";

        /// <summary>
        /// Fetches one asset by primary key. GetPhoto(int) uses it to build the photo, and
        /// CheckPhotoExist uses it only to test whether a row comes back.
        /// </summary>
        private const string SqlGetPhotoById =
            "select [ZGENERICASSET].[Z_PK] as [id]" +
            ", [ZKIND] as [kind]" +
            ", [ZDIRECTORY] as [dir]" +
            ",[ZFILENAME] as [filename]" +
            ", [ZTHUMBNAILINDEX] as [thumbnailindex]" +
            ", ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated]" +
            ",ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed]" +
            ",  [ZSAVEDASSETTYPE] as [savedassetype]" +
            ", [ZUUID] as [uid]" +
            ", [ZCOMPLETE] as [complete]" +
            ", [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] " +
            "from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = " +
            "[ZADDITIONALASSETATTRIBUTES].[ZASSET]" +
            "where [ZGENERICASSET].[Z_PK] = @id";


        /// <summary>
        /// Fetches one asset by its ZUUID blob. GetPhoto(byte[]) passes the raw bytes as the
        /// parameter.
        /// </summary>
        private const string SqlGetPhotoByUid =
            "select [ZGENERICASSET].[Z_PK] as [id]" +
            ", [ZKIND] as [kind]" +
            ", [ZDIRECTORY] as [dir]" +
            ",[ZFILENAME] as [filename]" +
            ", [ZTHUMBNAILINDEX] as [thumbnailindex]" +
            ", ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated]" +
            ",ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed]" +
            ",  [ZSAVEDASSETTYPE] as [savedassetype]" +
            ", [ZUUID] as [uid]" +
            ", [ZCOMPLETE] as [complete]" +
            ", [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] " +
            "from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = " +
            "[ZADDITIONALASSETATTRIBUTES].[ZASSET]" +
            "where [ZUUID] = @id";


        /// <summary>
        /// Fetches an album by its ZUUID blob, for GetAlbum(byte[]).
        /// </summary>
        private const string SqlGetAlbumByUid =
            "select [Z_PK] as [id] " +
            ",[ZKIND] as [kind]" +
            ",[ZCACHEDCOUNT] as [photocount]" +
            ",[ZTITLE] as [title]" +
            ",  [ZKEYASSET] as [keyphoto]" +
            ", [ZUUID] as [uid] " +
            "from [ZGENERICALBUM] " +
             " where [ZUUID] = @id " +
            " order by [ZUUID] ";

        /// <summary>
        /// Uses SQLite's max() aggregate with bare columns, so the other columns come from the
        /// asset with the greatest ZUUID among type 256. Blobs compare bytewise. The query returns
        /// one row, and that row holds NULLs when no asset matches.
        /// </summary>
        private const string SqlGetMaxPhotoUid =
            "select [ZGENERICASSET].[Z_PK] as [id]" +
            ", [ZKIND] as [kind]" +
            ", [ZDIRECTORY] as [dir]" +
            ",[ZFILENAME] as [filename]" +
            ", [ZTHUMBNAILINDEX] as [thumbnailindex]" +
            ", ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated]" +
            ",ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed]" +
            ",  [ZSAVEDASSETTYPE] as [savedassetype]" +
            ", [ZUUID] as [uid]" +
            ", [ZCOMPLETE] as [complete]" +
            ", [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] " +
            ", max([ZUUID])  " +
            "from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = " +
            "[ZADDITIONALASSETATTRIBUTES].[ZASSET] where [ZGENERICASSET].[ZSAVEDASSETTYPE] = 256";

        private const string SqlGetMaxPhotoId =
            "select [ZGENERICASSET].[Z_PK] as [id]" +
            ", [ZKIND] as [kind]" +
            ", [ZDIRECTORY] as [dir]" +
            ",[ZFILENAME] as [filename]" +
            ", [ZTHUMBNAILINDEX] as [thumbnailindex]" +
            ", ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated]" +
            ",ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed]" +
            ",  [ZSAVEDASSETTYPE] as [savedassetype]" +
            ", [ZUUID] as [uid]" +
            ", [ZCOMPLETE] as [complete]" +
            ", [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] " +
            ", max([ZGENERICASSET].[Z_PK])  " +
            "from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK]" +
            " = [ZADDITIONALASSETATTRIBUTES].[ZASSET]";

        #region Primary Key

        /// <summary>
        /// Reads every row of the Core Data style counter table Z_PRIMARYKEY, aliasing the columns
        /// to id, name, max and super for parsePrimaryKey.
        /// </summary>
        private const string SqlGetPrimaryKeys =
            "select [Z_PRIMARYKEY].[Z_ENT] as id, [Z_PRIMARYKEY].[Z_NAME] as name, [Z_PRIMARYKEY].[Z_MAX] as max" +
            ",[Z_PRIMARYKEY].[Z_SUPER] as super " +
            " from [Z_PRIMARYKEY] ";

        /// <summary>
        /// Reads the counter row for one entity name. AddAlbum asks for "GenericAlbum" to derive
        /// the next album id.
        /// </summary>
        private const string SqlGetPrimaryKeyByName =
            "select [Z_PRIMARYKEY].[Z_ENT] as id, [Z_PRIMARYKEY].[Z_NAME] as name, [Z_PRIMARYKEY].[Z_MAX] as max" +
            ",[Z_PRIMARYKEY].[Z_SUPER] as super " +
            " from [Z_PRIMARYKEY] where [Z_PRIMARYKEY].[Z_NAME] = @name";

        /// <summary>
        /// Writes back the counter row identified by Z_ENT. All three other columns are overwritten
        /// with the values in the PrimaryKey object.
        /// </summary>
        private const string SqlUpdatePrimaryKey =
            "update [Z_PRIMARYKEY] set [Z_NAME] = @name,[Z_MAX] = @max, [Z_SUPER] = @super where [Z_PRIMARYKEY].[Z_ENT] = @id";

        #endregion

        /// <summary>
        /// Like SqlGetMaxPhotoUid, but for albums of one kind. The bare columns come from the album
        /// holding the greatest ZUUID blob, and CreateAlbumUid passes kind 1550.
        /// </summary>
        private const string SqlGetMaxAlbumUid =
    "select [Z_PK] as [id] " +
    ",[ZKIND] as [kind]" +
    ",[ZCACHEDCOUNT] as [photocount]" +
    ",[ZTITLE] as [title]" +
    ",  [ZKEYASSET] as [keyphoto]" +
    ", [ZUUID] as [uid] , max([ZUUID]) from [ZGENERICALBUM] where [ZGENERICALBUM].[ZKIND] = @kind";

        private const string SqlGetMaxAlbumId =
    "select [Z_PK] as [id] " +
    ",[ZKIND] as [kind]" +
    ",[ZCACHEDCOUNT] as [photocount]" +
    ",[ZTITLE] as [title]" +
    ",  [ZKEYASSET] as [keyphoto]" +
    ", [ZUUID] as [uid] , max([Z_PK]) from [ZGENERICALBUM]";


        private const string SqlUpdatePhotoComplete = "update  [ZGENERICASSET] set [ZCOMPLETE] = @complete " +
                                                                 " where [ZGENERICASSET].[Z_PK] = @id";

        /// <summary>
        /// Renames one album. EditAlbum checks first that the album exists.
        /// </summary>
        private const string SqlUpdateAlbumTitle = "update  [ZGENERICALBUM] set [ZTITLE] = @title " +
                                                                 " where [ZGENERICALBUM].[Z_PK] = @id";

        #endregion

        /// <summary>
        /// Path of the SQLite file. Every helper made by GetSqliteHelper opens this file.
        /// </summary>
        private string m_dbPath;
        /// <summary>
        /// OS version of the device. Only Major is read: 5 and 6 select their own link tables, and
        /// any other value falls through to the 7 layout.
        /// </summary>
        private Version m_osVersion;

        /// <summary>
        /// Stores the settings and opens nothing. Each call later opens the database itself or uses
        /// the helper the caller passes.
        /// </summary>
        public Photo5Dao(string photoDBPath, Version osVersion, AlbumCategory albumType)
        {
            m_dbPath = photoDBPath;
            m_osVersion = osVersion;
            m_albumCategory = albumType;
        }

        public string DBPath
        {
            get { return m_dbPath; }
        }

        /// <summary>
        /// Returns a new helper on every call, so the caller owns it and must dispose it. Dates are
        /// read as ticks with unspecified kind.
        /// </summary>
        public SqliteHelper GetSqliteHelper()
        {
            return new SqliteHelper(m_dbPath, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// Opens a helper, counts photos with it and disposes it before returning.
        /// </summary>
        public bool GetPhotoCount(out int count)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper())
            {
                return GetPhotoCount(out count, sqliteHelper);
            }
        }

        /// <summary>
        /// Filters on saved asset type 3 when the category is exactly Camera and on 256 otherwise,
        /// including combined flags. For example, Camera | Library does not equal Camera, so it
        /// counts type 256. The method returns false only when no row comes back.
        /// </summary>
        public bool GetPhotoCount(out int count, SqliteHelper sqliteHelper)
        {
            count = 0;
            // The initial 256 is overwritten by every branch of the switch below.
            int kind = 256;
            switch (m_albumCategory)
            {
                case AlbumCategory.Camera:
                    kind = 3;
                    break;

                case AlbumCategory.Library:
                    kind = 256;
                    break;

                default:
                    kind = 256;
                    break;
            }
            // The kind chosen above is bound as @assettype.
            DataTable dt = sqliteHelper.ExecuteDataTable(SqlPhotoCount,
                new SqliteParameter("@assettype", kind));
            // count(*) yields a row even for an empty table, so this normally succeeds and a count
            // of 0 is still reported as true.
            if (dt.Rows.Count > 0)
            {
                count = Convert.ToInt32(dt.Rows[0]["count"]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens a helper, totals photo sizes with it and disposes it before returning.
        /// </summary>
        public bool GetPhotoSize(out long size)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper())
            {
                return GetPhotoSize(out size, sqliteHelper);
            }
        }

        /// <summary>
        /// Chooses the asset type the same way GetPhotoCount does, then totals the original file
        /// sizes. The method returns true on every path. size stays 0 when no row comes back or the
        /// sum is NULL.
        /// </summary>
        public bool GetPhotoSize(out long size, SqliteHelper sqliteHelper)
        {
            size = 0;
            int kind = 256;
            switch (m_albumCategory)
            {
                case AlbumCategory.Camera:
                    kind = 3;
                    break;

                case AlbumCategory.Library:
                    kind = 256;
                    break;

                default:
                    kind = 256;
                    break;
            }
            DataTable dt = sqliteHelper.ExecuteDataTable(SqlPhotoSize,
                new SqliteParameter("@assettype", kind));
            if (dt.Rows.Count > 0)
            {
                // sum over zero matching rows gives DBNull, which Convert.ToInt64 would reject, so
                // that case is mapped to 0 here.
                if (!(dt.Rows[0]["size"] is System.DBNull))
                {
                    size = Convert.ToInt64(dt.Rows[0]["size"]);
                }
                else
                {
                    size = 0;
                }
                return true;
            }

            return true;
        }

        #region Albums

        /// <summary>
        /// Opens a helper, reads the albums with it and disposes it before returning.
        /// </summary>
        public IAlbumInfo[] GetAlbums()
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper())
            {
                return GetAlbums(sqliteHelper);
            }
        }

        /// <summary>
        /// Builds the ordered album list. The final order is the real camera album first, then the
        /// library pseudo-album when Library is in the mask, then the stream album, then the
        /// ordinary library albums in the order the query returns them. The three special entries
        /// are inserted at index 0 in reverse order to achieve this.
        /// </summary>
        public AlbumInfo5[] GetAlbums(SqliteHelper sqliteHelper)
        {
            DataTable dt = sqliteHelper.ExecuteDataTable(SqlGetAlbums);
            List<AlbumInfo5> list = new List<AlbumInfo5>();
            AlbumInfo5 camera = null;
            AlbumInfo5 stream = null;
            foreach (DataRow dr in dt.Rows)
            {
                AlbumInfo5 album = parseAlbumInfo(dr);
                if (album != null)
                {
                    // Keeps an album only when all of its category bits are in the mask. An album
                    // with category None (0) always passes, because 0 & mask == 0, but the switch
                    // has no case for it, so it is not added.
                    if ((album.Category & m_albumCategory) == album.Category)
                    {
                        switch (album.Category)
                        {
                            case AlbumCategory.Camera:
                                {
                                    // Only the Real camera album is kept and retitled. Virtual
                                    // camera albums pass the filter but are dropped. If several
                                    // Real camera rows exist, the last one read wins.
                                    if (album.Kind == AlbumKind.Real)
                                    {
                                        album.Title = DORLAVIO.Localization.ML.GetText("INF_PhotoCamera", "Camera");
                                        camera = album;
                                    }
                                    break;
                                }
                            case AlbumCategory.Stream:
                                {
                                    if (album.Kind == AlbumKind.Real)
                                    {
                                        album.Title = DORLAVIO.Localization.ML.GetText("INF_PhotoStream", "PhotoStream");
                                        stream = album;
                                    }
                                    break;
                                }
                            case AlbumCategory.Library:
                                {

                                    list.Add(album);
                                    break;
                                }
                        }
                    }
                }
            }
            // Because each insert goes to index 0, the item inserted last ends up first. Stream
            // goes in first and camera last, so the final order is camera, library, stream.
            if (stream != null)
            {
                list.Insert(0, stream);
            }
            // The library entry is synthetic and built by getLibraryAlbumInfo. It is added
            // whenever the Library bit is set, even when no type 256 asset exists, in which case
            // its count is 0.
            if ((m_albumCategory & AlbumCategory.Library) == AlbumCategory.Library)
            {
                AlbumInfo5 library = getLibraryAlbumInfo(sqliteHelper);
                list.Insert(0, library);
            }
            if (camera != null)
            {
                list.Insert(0, camera);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Builds the pseudo-album for all type 256 assets. It uses id LibraryAlbumId, the fixed
        /// LibraryUid, key photo -1, and a count taken from a live count query instead of a cached
        /// column.
        /// </summary>
        private AlbumInfo5 getLibraryAlbumInfo(SqliteHelper sqliteHelper)
        {
            string title = DORLAVIO.Localization.ML.GetText("INF_PhotoLibrary", "My Pictures");
            // The parameter is bound under the name "kind" without '@', while the SQL text uses
            // @kind.
            DataTable dt = sqliteHelper.ExecuteDataTable(SqlAssetCountByKind,
                  new SqliteParameter("kind", 256));
            int count = 0;
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                count = Convert.ToInt32(dr["count"]);
            }
            // The category is Library and the kind is Real, so GetAlbums' filter treats it as a
            // library album.
            AlbumInfo5 album = new AlbumInfo5(LibraryAlbumId, AlbumCategory.Library, AlbumKind.Real, title, count, -1, LibraryUid.ToByteArray());
            return album;
        }

        public AlbumInfo5 GetAlbum(int id)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper())
            {
                return GetAlbum(id, sqliteHelper);
            }
        }

        /// <summary>
        /// Returns null when the id matches no row. The pseudo id -1 is answered from
        /// getLibraryAlbumInfo without touching ZGENERICALBUM.
        /// </summary>
        public AlbumInfo5 GetAlbum(int id, SqliteHelper sqliteHelper)
        {
            if (id == LibraryAlbumId)
            {
                return getLibraryAlbumInfo(sqliteHelper);
            }
            DataTable dt = sqliteHelper.ExecuteDataTable(SqlGetAlbumById,
                new SqliteParameter("@id", id));
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                AlbumInfo5 info = parseAlbumInfo(dr);
                return info;
            }
            return null;
        }

        public AlbumInfo5 GetAlbum(byte[] id)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper())
            {
                return GetAlbum(id, sqliteHelper);
            }
        }

        /// <summary>
        /// Looks up an album by the raw uid bytes and returns null when no row matches. This lookup
        /// has no special case for LibraryUid, so the pseudo-album is not found this way.
        /// </summary>
        public AlbumInfo5 GetAlbum(byte[] id, SqliteHelper sqliteHelper)
        {
            DataTable dt = sqliteHelper.ExecuteDataTable(SqlGetAlbumByUid,
                new SqliteParameter("@id", id));
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];

                return parseAlbumInfo(dr);
            }
            return null;
        }


        public bool EditAlbum(int albumId, string title)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper())
            {
                return EditAlbum(albumId, title, sqliteHelper);
            }
        }

        /// <summary>
        /// Returns false when the album does not exist or the update throws. Otherwise it returns
        /// whatever ExecuteTransaction reports. The library pseudo id passes the existence check
        /// without a query.
        /// </summary>
        public bool EditAlbum(int albumId, string title, SqliteHelper sqliteHelper)
        {
            if (!CheckAlbumExist(sqliteHelper, albumId))
            {
                return false;
            }
            // The command array and the parameter array line up by index. Each statement gets the
            // parameter set at the same position.
            string[] cmd = new string[] 
            {
                SqlUpdateAlbumTitle,
            };
            SqliteParameter[][] parameter = new SqliteParameter[][] {
                new SqliteParameter[] { new SqliteParameter("@id",albumId),new SqliteParameter("@title",title)}
            };
            try
            {
                return sqliteHelper.ExecuteTransaction(cmd, parameter);
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Removes an album's links and then the album row. It returns false when the album is
        /// missing or the call throws.
        /// </summary>
        public bool DeleteAlbum(int albumId, SqliteHelper sqliteHelper)
        {
            if (!CheckAlbumExist(sqliteHelper, albumId))
            {
                return false;
            }
            string[] cmd;
            // The link table depends on the OS major version. Both statements use @id, so two
            // identical parameter sets are built, one per command.
            if (m_osVersion.Major == 5)
            {
                cmd = new string[] 
            {
                SqlDeleteAlbumLinks5,
                SqlDeleteAlbum
            };
            }
            else if (m_osVersion.Major == 6)
            {
                cmd = new string[] 
            {
                SqlDeleteAlbumLinks6,
                SqlDeleteAlbum
            };
            }
            else
            {
                cmd = new string[] 
            {
                SqlDeleteAlbumLinks7,
                SqlDeleteAlbum
            };
            }
            SqliteParameter[][] parameter = new SqliteParameter[][] {
                new SqliteParameter[] { new SqliteParameter("@id",albumId) }, new SqliteParameter[] { new SqliteParameter("@id",albumId) }
            };
            try
            {
                return sqliteHelper.ExecuteTransaction(cmd, parameter);
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteAlbum(int albumId)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper())
            {
                return DeleteAlbum(albumId, sqliteHelper);
            }
        }

        /// <summary>
        /// Creates a new user album. The uid comes from CreateAlbumUid, the id comes from the
        /// GenericAlbum counter in Z_PRIMARYKEY plus one, and the row is stored with kind 1550 and
        /// a photo count of 0. Example: with Z_MAX 12 the new album gets id 13, and the counter is
        /// then written back as 13.
        /// </summary>
        public bool AddAlbum(string title, out AlbumInfo5 album, SqliteHelper sqliteHelper)
        {
            int albumId = 0;
            Guid uid;
            // The uid is computed from the current greatest album and photo uids, so it must be
            // read before the insert to avoid reusing an existing value.
            CreateAlbumUid(sqliteHelper, out uid);
            PrimaryKey pk = GetPrimaryKeyByName("GenericAlbum", sqliteHelper);
            DataTable dt = sqliteHelper.ExecuteDataTable(SqlGetMaxPhotoId);
            if (pk != null)
            {
                albumId = pk.max + 1;
            }
            // albumId stays 0 when there is no GenericAlbum counter row, and the fallback id 1 is
            // used in that case.
            if (albumId == 0)
            {
                albumId = 1;
            }
            album = new AlbumInfo5(albumId, AlbumCategory.Library, AlbumKind.Virtual, title, 0, -1, uid.ToByteArray());
            // Overrides the kind after construction, so the row is stored with 1550 while the
            // object's category and AlbumKind still come from the constructor arguments.
            album.kind = 1550;
            string[] cmd = new string[] 
            {
                SqlInsertAlbum,
            };
            SqliteParameter[][] parameter = new SqliteParameter[][] {
                new SqliteParameter[] {
                    new SqliteParameter("@id", albumId)
                    ,new SqliteParameter("@kind",album.kind)
                    ,new SqliteParameter(DbType.Int32) { ParameterName = "@photocount", Value = 0 }
                    ,new SqliteParameter("@title",album.Title)
                    ,new SqliteParameter("@uid", uid.ToByteArray())
                }
            };
            try
            {
                // After the insert call returns, the counter is advanced so the next AddAlbum
                // computes a different id. This happens whatever ExecuteTransaction returned, and
                // it is skipped when no counter row exists.
                bool ret = sqliteHelper.ExecuteTransaction(cmd, parameter);
                if (pk!=null)
                {
                    pk.max += 1;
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
        /// Links an existing photo to an existing album. It returns false if either one is missing
        /// or the insert throws. The library pseudo id passes the album check, so it reaches the
        /// insert as album -1.
        /// </summary>
        public bool AddPhotoToAlbum(int photoId, int albumId, SqliteHelper sqliteHelper)
        {

            if (!CheckAlbumExist(sqliteHelper, albumId))
            {
                return false;
            }
            if (!CheckPhotoExist(sqliteHelper, photoId))
            {
                return false;
            }
            string[] cmd = null;
            // Major 5 writes Z_6ASSETS, 6 writes Z_8ASSETS, and every other major value writes
            // Z_11ASSETS.
            if (m_osVersion.Major == 5)
            {
                cmd = new string[] 
                {
                SqlAddPhotoToAlbum5
                };
            }
            else if (m_osVersion.Major == 6)
            {
                cmd = new string[] 
                {
                SqlAddPhotoToAlbum6
                };
            }
            else
            {
                cmd = new string[] 
                {
                SqlAddPhotoToAlbum7
                };
            }
            SqliteParameter[][] parameter = new SqliteParameter[][] {
                new SqliteParameter[] { new SqliteParameter("@albumid", albumId), new SqliteParameter("@photoid", photoId) }
            };
            try
            {
                return sqliteHelper.ExecuteTransaction(cmd, parameter);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes only the link row that matches both ids, checking first that both the album and
        /// the photo exist. The photo row and its other album links are left in place.
        /// </summary>
        public bool RemovePhotoFromAlbum(int photoId, int albumId, SqliteHelper sqliteHelper)
        {

            if (!CheckAlbumExist(sqliteHelper, albumId))
            {
                return false;
            }
            if (!CheckPhotoExist(sqliteHelper, photoId))
            {
                return false;
            }
            string[] cmd;
            if (m_osVersion.Major == 5)
            {
                cmd = new string[] 
                {
                SqlRemovePhotoFromAlbum5
                };
            }
            else if (m_osVersion.Major == 6)
            {
                cmd = new string[] 
                {
                SqlRemovePhotoFromAlbum6
                };
            }
            else
            {
                cmd = new string[] 
                {
               SqlRemovePhotoFromAlbum7
                };
            }
            SqliteParameter[][] parameter = new SqliteParameter[][] {
                new SqliteParameter[] { new SqliteParameter("@albumid", albumId), new SqliteParameter("@photoid", photoId) }
            };
            try
            {
                return sqliteHelper.ExecuteTransaction(cmd, parameter);
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Photos

        /// <summary>
        /// The id is random and is not checked against existing rows or Z_PRIMARYKEY. The method
        /// returns true on every path.
        /// </summary>
        public bool CreateNewId(out int photoId)
        {

            photoId = IOSUtils.GenerateRandomIntId();
            return true;
        }

        /// <summary>
        /// Inserts an asset row under the caller's id with saved asset type 256, so GetPhotos for
        /// the library lists it. Kind, thumbnail index and complete are 0. The out photo is built
        /// before the insert, so the caller receives it even when this returns false.
        /// </summary>
        public bool AddPhoto(int id, out PhotoInfo5 photo, SqliteHelper sqliteHelper)
        {
            Guid uid;
            // Photos draw their uid from CreateAlbumUid too, so albums and photos share one
            // increasing uid sequence.
            CreateAlbumUid(sqliteHelper, out uid);
            string[] cmd = new string[] 
            {
                SqlInsertPhoto
            };
            // One timestamp fills the modification date, creation date and sort token, so a new
            // photo sorts by when it was added.
            long now = IOSUtils.DateTimeTo2001(DateTime.Now);
            SqliteParameter[][] parameter = new SqliteParameter[][] { 
                new SqliteParameter[] {
                    new SqliteParameter("@id",id)
                    , new SqliteParameter("@savedassetype", 256)
                    , new SqliteParameter(DbType.Int32) { ParameterName = "@thumbnailindex", Value = 0 }
                    , new SqliteParameter(DbType.Int32) { ParameterName = "@kind", Value = 0 }
                    , new SqliteParameter(DbType.Int32) { ParameterName = "@complete", Value = 0 }
                    , new SqliteParameter("@modifydate", now)
                    , new SqliteParameter("@createdate", now)
                    , new SqliteParameter("@sorttoken", now)
                    , new SqliteParameter("@uid", uid.ToByteArray())                    
                }
            };
            // Directory and filename are empty here, so this object's path and checksum differ
            // from what parsePhotoInfo would produce for the same row later.
            photo = new PhotoInfo5(id, string.Empty, string.Empty, uid.ToByteArray(), DateTime.Now,
                PhotoType.Photo);
            try
            {
                bool b = sqliteHelper.ExecuteTransaction(cmd, parameter);
                return b;
            }
            catch
            {
                Loger.WriteLine("AddPhoto sqliteHelper.ExecuteTransaction failed!", LogerLevel.Debug);
                return false;
            }
        }

        /// <summary>
        /// Deletes the photo's album links first and then the asset row. It returns false when the
        /// photo is missing or the call throws.
        /// </summary>
        public bool DeletePhoto(int id, SqliteHelper sqliteHelper)
        {
            if (!CheckPhotoExist(sqliteHelper, id))
            {
                return false;
            }
            string[] cmd;
            // The link table depends on the OS major version, and any major other than 5 or 6 uses
            // Z_11ASSETS.
            if (m_osVersion.Major == 5)
            {
                cmd = new string[] { SqlDeletePhotoLinks5, SqlDeletePhoto };
            }
            else if (m_osVersion.Major == 6)
            {
                cmd = new string[] { SqlDeletePhotoLinks6, SqlDeletePhoto };
            }
            else
            {
                cmd = new string[] { SqlDeletePhotoLinks7, SqlDeletePhoto };
            }
            // Two identical @id sets, one for each command in cmd.
            SqliteParameter[][] parameter = new SqliteParameter[][] { new SqliteParameter[] { new SqliteParameter("@id", id) },
            new SqliteParameter[] { new SqliteParameter("@id", id) } };
            try
            {
                return sqliteHelper.ExecuteTransaction(cmd, parameter);
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// The pseudo id -1 is reported as existing without a query. Any other id must match a
        /// ZGENERICALBUM row.
        /// </summary>
        private bool CheckAlbumExist(SqliteHelper sqliteHelper, int albumid)
        {
            if (albumid == LibraryAlbumId)
            {
                return true;
            }
            DataTable dt = sqliteHelper.ExecuteDataTable(SqlGetAlbumById,
                 new SqliteParameter("@id", albumid));
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Exists when SqlGetPhotoById returns at least one row. The asset type is not checked.
        /// </summary>
        private bool CheckPhotoExist(SqliteHelper sqliteHelper, int photoid)
        {
            DataTable dt = sqliteHelper.ExecuteDataTable(SqlGetPhotoById,
                 new SqliteParameter("@id", photoid));
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        public PhotoInfo5[] GetPhotos(int albumId)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper())
            {
                return GetPhotos(albumId, sqliteHelper);
            }
        }

        /// <summary>
        /// Returns an empty array, never null, when the query fails or matches nothing. The pseudo
        /// id selects all type 256 assets. Other ids read the link table that matches the OS major
        /// version.
        /// </summary>
        public PhotoInfo5[] GetPhotos(int albumId, SqliteHelper sqliteHelper)
        {
            DataTable dt = null;
            try
            {
                // The library branch is checked before the version branches, so it reads no link
                // table on any OS version.
                if (albumId == LibraryAlbumId)
                {

                    dt = sqliteHelper.ExecuteDataTable(SqlGetLibraryPhotos);
                }
                else if (m_osVersion.Major == 5)
                {
                    dt = sqliteHelper.ExecuteDataTable(SqlGetAlbumPhotos5,
                          new SqliteParameter("id", albumId));
                }
                else if (m_osVersion.Major == 6)
                {
                    dt = sqliteHelper.ExecuteDataTable(SqlGetAlbumPhotos6,
                        new SqliteParameter("id", albumId));
                }
                else
                {
                    dt = sqliteHelper.ExecuteDataTable(SqlGetAlbumPhotos7,
                        new SqliteParameter("id", albumId));
                }
            }
            catch (FormatException ex)
            {
                Loger.WriteLine(string.Format("GetPhoto DateTime Ex:{0}", ex), LogerLevel.Warn);
            }
            catch (Mono.Data.Sqlite.SqliteException sqliteEx)
            {
                Loger.WriteLine(string.Format("GetPhotos SQLiteException Ex:{0}", sqliteEx), LogerLevel.Warn);
                dt = null;
            }

            // When a FormatException was caught, dt was never assigned and is still null, so that
            // case also yields an empty array. A parsed row whose id reads as int.MinValue adds a
            // null entry.
            List<PhotoInfo5> list = new List<PhotoInfo5>();
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    PhotoInfo5 p5 = parsePhotoInfo(dr);
                    list.Add(p5);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Lists assets of one saved asset type, ordered by uid. It is mapped and returns on
        /// failure the same way as GetPhotos(int, …). Exceptions other than the two caught types
        /// propagate to the caller.
        /// </summary>
        public PhotoInfo5[] GetPhotos(AssetType assetType, SqliteHelper sqliteHelper)
        {
            List<PhotoInfo5> list = new List<PhotoInfo5>();
            DataTable dt = null;
            try
            {
                dt = sqliteHelper.ExecuteDataTable(SqlGetPhotosByAssetType,
                    new SqliteParameter("saveassettype", (int)assetType));
            }
            catch (FormatException ex)
            {
                Loger.WriteLine(string.Format("GetPhoto DateTime Ex:{0}", ex), LogerLevel.Warn);
            }
            catch (Mono.Data.Sqlite.SqliteException sqliteEx)
            {
                Loger.WriteLine(string.Format("GetPhotos SQLiteException Ex:{0}", sqliteEx), LogerLevel.Warn);
                dt = null;
            }
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    PhotoInfo5 p5 = parsePhotoInfo(dr);
                    list.Add(p5);
                }
            }
            return list.ToArray();
        }

        public PhotoInfo5 GetPhoto(int id)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper())
            {
                return GetPhoto(id, sqliteHelper);
            }
        }

        public PhotoInfo5 GetPhoto(byte[] id)
        {
            using (SqliteHelper sqliteHelper = GetSqliteHelper())
            {
                return GetPhoto(id, sqliteHelper);
            }
        }

        /// <summary>
        /// Returns null when the id matches nothing, the query throws one of the two caught
        /// exceptions, or the row's id cannot be read.
        /// </summary>
        public PhotoInfo5 GetPhoto(int id, SqliteHelper sqliteHelper)
        {
            DataTable dt = null;
            try
            {
                dt = sqliteHelper.ExecuteDataTable(SqlGetPhotoById,
                    new SqliteParameter("@id", id));
            }
            catch (FormatException ex)
            {
                Loger.WriteLine(string.Format("GetPhoto DateTime Ex:{0}", ex), LogerLevel.Warn);
            }
            catch (Mono.Data.Sqlite.SqliteException sqliteEx)
            {
                Loger.WriteLine(string.Format("GetPhoto SQLiteException Ex:{0}", sqliteEx), LogerLevel.Warn);
                dt = null;
            }
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    return parsePhotoInfo(dr);
                }
            }
            return null;
        }

        /// <summary>
        /// Same flow as GetPhoto(int, …), but matched on the ZUUID blob instead of the primary key.
        /// </summary>
        public PhotoInfo5 GetPhoto(byte[] id, SqliteHelper sqliteHelper)
        {
            DataTable dt = null;
            try
            {
                dt = sqliteHelper.ExecuteDataTable(SqlGetPhotoByUid,
                    new SqliteParameter("@id", id));
            }
            catch (FormatException ex)
            {
                Loger.WriteLine(string.Format("GetPhoto DateTime Ex:{0}", ex), LogerLevel.Warn);
            }
            catch (Mono.Data.Sqlite.SqliteException sqliteEx)
            {
                Loger.WriteLine(string.Format("GetPhoto SQLiteException Ex:{0}", sqliteEx), LogerLevel.Warn);
                dt = null;
            }
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    return parsePhotoInfo(dr);
                }
            }
            return null;
        }

        #endregion

        #region Primary Key

        /// <summary>
        /// Returns null when no counter row has this name. Otherwise it returns the first matching
        /// row's values.
        /// </summary>
        public PrimaryKey GetPrimaryKeyByName(string name, SqliteHelper sqliteHelper)
        {
            DataTable dt = sqliteHelper.ExecuteDataTable(SqlGetPrimaryKeyByName,
                new SqliteParameter("name", name));
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                PrimaryKey pk = parsePrimaryKey(dr);
                return pk;
            }
            return null;
        }

        /// <summary>
        /// Reports success when at least one row was updated. It matches on the id that was read
        /// earlier, not on the name.
        /// </summary>
        private bool UpdatePrimaryKey(PrimaryKey pk, SqliteHelper sqliteHelper)
        {
            int count = sqliteHelper.ExecuteNonQuery(SqlUpdatePrimaryKey,
              new SqliteParameter("id", pk.id),
             new SqliteParameter("name", pk.name),
             new SqliteParameter("max", pk.max),
             new SqliteParameter("super", pk.super)
                );
            return count > 0;
        }

        #endregion

        /// <summary>
        /// Derives the next uid from the uid of the kind 1550 album with the greatest ZUUID and the
        /// uid of the type 256 asset with the greatest ZUUID. IOSUtils.CompareGuid decides whether
        /// the photo uid replaces the album uid. The chosen value is passed to
        /// IOSUtils.IncreaseGuid, and DefaultUid is used when neither query gives a uid.
        /// </summary>
        private void CreateAlbumUid(SqliteHelper sqliteHelper, out Guid uid)
        {
            byte[] buf = null;
            // This first query is not wrapped in a try, so its exceptions propagate to the caller,
            // unlike the photo query below.
            DataTable dt = sqliteHelper.ExecuteDataTable(SqlGetMaxAlbumUid,
           new SqliteParameter("@kind", 1550));
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    AlbumInfo5 ai5 = null;
                    // The max() query gives one row. Its NULL id on an empty table makes
                    // parseAlbumInfo return null, which leaves buf unset.
                    foreach (DataRow dr in dt.Rows)
                    {
                        ai5 = parseAlbumInfo(dr);
                        if (ai5 != null)
                        {
                            buf = ai5.UidData;
                        }
                        break;
                    }
                }
            }
            // A FormatException from reading dates is logged here. In that case dt is cleared so
            // no photo row is parsed.
            try
            {
                dt = sqliteHelper.ExecuteDataTable(SqlGetMaxPhotoUid);
            }
            catch (FormatException ex)
            {
                Loger.WriteLine(string.Format("GetPhoto DateTime Ex:{0}", ex), LogerLevel.Warn);
                dt = null;
            }
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    // The counter limits the loop to the first row, matching the one row the
                    // aggregate query returns.
                    int index = 0;

                    foreach (DataRow dr in dt.Rows)
                    {
                        if (index >= 1)
                        {
                            break;
                        }
                        index++;
                        PhotoInfo5 pi5 = parsePhotoInfo(dr);
                        if (pi5 != null)
                        {
                            // The album uid is replaced when no album uid was found or when
                            // IOSUtils.CompareGuid returns true for the pair.
                            if (buf == null || (buf != null && IOSUtils.CompareGuid(pi5.UidData, buf)))
                            {
                                buf = pi5.UidData;
                            }
                        }
                    }
                }
            }
            // buf is null only when both the album and the photo queries failed to give a parsable
            // row.
            if (buf == null)
            {
                uid = DefaultUid;
            }
            else
            {
                uid = IOSUtils.IncreaseGuid(buf);
            }
        }

        #region ParseData

        /// <summary>
        /// Maps an album row to AlbumInfo5 and returns null when the id cannot be read as an int. A
        /// missing key photo becomes -1.
        /// </summary>
        private AlbumInfo5 parseAlbumInfo(DataRow dr)
        {
            int id = IOSUtils.SafeGetInt(dr, "id");
            // IOSUtils.SafeGetInt reports an unreadable id as int.MinValue, and that case is
            // treated as "no album".
            if (id == int.MinValue)
            {
                return null;
            }
            string title = IOSUtils.SafeGetStr(dr, "title");
            int kind = IOSUtils.SafeGetInt(dr, "kind");
            int photoCount = IOSUtils.SafeGetInt(dr, "photocount");
            int keyPhoto = IOSUtils.SafeGetInt(dr, "keyphoto");
            byte[] uid = IOSUtils.SafeGetBuffer(dr, "uid");
            AlbumKind ak = AlbumKind.Virtual;
            AlbumCategory ac = AlbumCategory.Library;
            // Kinds 15, 1550 and 1551 map to a Library Virtual album, 2 to Camera Virtual, and
            // 1000 to Camera Real. Any other kind gets category None with AlbumKind left at
            // Virtual. GetAlbums then drops None albums.
            switch (kind)
            {
                case 15:
                case 1550:

                case 1551:
                    ac = AlbumCategory.Library; ak = AlbumKind.Virtual;
                    break;
                case 2:
                    ac = AlbumCategory.Camera; ak = AlbumKind.Virtual;
                    break;
                case 1000:
                    ac = AlbumCategory.Camera; ak = AlbumKind.Real;
                    break;
                default:
                    ac = AlbumCategory.None;
                    break;
            }
            // Example: a row with keyphoto NULL, read as int.MinValue, is stored with key photo
            // -1.
            AlbumInfo5 ai5 = new AlbumInfo5(id, ac, ak, title, photoCount, keyPhoto != int.MinValue ? keyPhoto : -1, uid);
            return ai5;
        }

        /// <summary>
        /// Maps an asset row to PhotoInfo5 and returns null when the id cannot be read. The size
        /// defaults to 0, a missing date becomes DateTime.Now, and kind 1 marks a live photo.
        /// </summary>
        private PhotoInfo5 parsePhotoInfo(DataRow dr)
        {
            int id = IOSUtils.SafeGetInt(dr, "id");
            if (id == int.MinValue)
            {
                return null;
            }
            int kind = IOSUtils.SafeGetInt(dr, "kind");
            string dir = IOSUtils.SafeGetStr(dr, "dir");
            string filename = IOSUtils.SafeGetStr(dr, "filename");
            // The checksum is the filename without its extension, or the id as text when there is
            // no filename. Example: "IMG_0007.JPG" gives "IMG_0007", and id 42 with no filename
            // gives "42".
            string checkSum = id.ToString();
            if (!string.IsNullOrEmpty(filename))
            {
                checkSum = System.IO.Path.GetFileNameWithoutExtension(filename);
            }
            int savedAssetType = IOSUtils.SafeGetInt(dr, "savedassetype");
            int thumbnailIndex = IOSUtils.SafeGetInt(dr, "thumbnailindex");
            long size = IOSUtils.SafeGetLong(dr, "size");
            // A missing size, read as long.MinValue, becomes 0, so callers that add sizes are not
            // thrown off by the sentinel.
            size = size != long.MinValue ? size : 0;
            object dateCreated = dr["datecreated"];
            DateTime createTime;
            // ROUND in the SQL returns a REAL, so the value arrives as a double and is cast twice
            // to reach the long that IOSUtils.DateTimeFrom2001 takes.
            if (dateCreated != null && dateCreated != System.DBNull.Value)
            {
                createTime = IOSUtils.DateTimeFrom2001((long)(double)dateCreated);
            }
            else
            {
                createTime = DateTime.Now;
            }
            object dateModifyed = dr["datemodifyed"];
            DateTime modifyTime;
            if (dateModifyed != null && dateModifyed != System.DBNull.Value)
            {
                modifyTime = IOSUtils.DateTimeFrom2001((long)(double)dateModifyed);
            }
            else
            {
                modifyTime = DateTime.Now;
            }
            byte[] uid = IOSUtils.SafeGetBuffer(dr, "uid");
            AlbumCategory ac = AlbumCategory.None;
            // Saved asset type 3 maps to Camera, 2 and 4 map to Stream, and 256 maps to Library.
            // Any other value keeps None.
            switch (savedAssetType)
            {
                case 3:
                    ac = AlbumCategory.Camera;
                    break;
                case 2:
                case 4:
                    ac = AlbumCategory.Stream;
                    break;
                case 256:
                    ac = AlbumCategory.Library;
                    break;
            }
            // The path is IOSUtils.PathCombile of the directory and filename columns.
            PhotoInfo5 pi5 = new PhotoInfo5(id, checkSum, IOSUtils.PathCombile(dir, filename), uid, ac, createTime, kind == 1 ? PhotoType.LivePhoto : PhotoType.Photo,
                size);
            pi5.thumbnailindex = thumbnailIndex;
            pi5.modifydate = modifyTime;
            return pi5;
        }

        /// <summary>
        /// Copies the four counter columns into a PrimaryKey. Unlike the other parse methods, it
        /// does not check for an unreadable id.
        /// </summary>
        private PrimaryKey parsePrimaryKey(DataRow dr)
        {
            int id = IOSUtils.SafeGetInt(dr, "id");
            string name = IOSUtils.SafeGetStr(dr, "name");
            int super = IOSUtils.SafeGetInt(dr, "super");
            int max = IOSUtils.SafeGetInt(dr, "max");
            PrimaryKey pk = new PrimaryKey();
            pk.id = id;
            pk.max = max;
            pk.name = name;
            pk.super = super;
            return pk;
        }

        #endregion
        #region ConvertUid

        /// <summary>
        /// Formats 16 bytes as 32 uppercase hex digits in array order, grouped 8-4-4-4-12 with
        /// dashes, for 36 characters in all. It throws for a null buffer or a length other than 16.
        /// </summary>
        public static string ConvertUid(byte[] uid)
        {
            if (uid == null)
            {
                throw new ArgumentNullException("Buffer UID");
            }
            if (uid.Length != 16)
            {
                throw new ArgumentException("Buffer UID Length must be 16 ");
            }
            char[] c = new char[uid.Length * 2];
            int Index = 0;
            // Each byte fills two chars: the high nibble from b / 16 and the low nibble from b %
            // 16. Example: 0xAB gives 10 and 11, which become "AB".
            for (int i = 0; i < uid.Length * 2; i += 2)
            {
                byte b = uid[Index++];

                c[i] = Hex(b / 16);
                c[i + 1] = Hex(b % 16);
            }
            StringBuilder sb = new StringBuilder(new string(c));
            // The dashes are inserted from the highest position down, so each insert leaves the
            // earlier offsets unchanged. Inserting at 8 first would shift the digits later offsets
            // point to.
            sb.Insert(20, '-');
            sb.Insert(16, '-');
            sb.Insert(12, '-');
            sb.Insert(8, '-');

            return sb.ToString();
        }

        /// <summary>
        /// Maps 0–9 to '0'–'9' and 10–15 to 'A'–'F'. Example: 11 becomes 11 - 10 + 'A', which is
        /// 'B'.
        /// </summary>
        private static char Hex(int value)
        {
            if (value < 10)
            {
                return (char)(value + '0');
            }
            return (char)(value - 10 + 'A');
        }
        #endregion
    }
}

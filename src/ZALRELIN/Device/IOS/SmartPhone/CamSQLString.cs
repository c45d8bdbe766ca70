namespace ZALRELIN.Device.IOS.SmartPhone
{
    /// <summary>
    /// Cam Roll SQL statements
    /// </summary>
    public static class CamSQLString
    {
        /// <summary>
        /// 4S/4GS/5A 
        /// Based on skey get Id from PhotoAlbum1
        /// </summary>
        public static string SQL_4x_GetPhotoIdByName = "SELECT primaryKey AS photoId FROM Photo WHERE title = @name";

        /// <summary>
        /// 4S/4GS/5A 
        /// Get total custom album count from PhotoAlbum1
        /// </summary>
        public static string SQL_4x_GetSumAlbums = "select count(*) from PhotoAlbum";



        /// <summary>
        /// 5S/5C 
        /// Get custom album list
        /// </summary>
        public static string SQL_5x_GetCusAlbumPVTotalCount = "select items.[albumID] as albumID,items.[albumTitle] as albumTitle, items.[keyId] as keyId,count(items.ItemID) as total from (select Z_PK as albumID, ZTITLE as albumTitle,Z_11ASSETS as ItemID,ZKEYASSET as keyId  from ZGENERICALBUM album left join Z_6ASSETS assets on assets.[Z_6ALBUMS] = album.[Z_PK] where album.[ZKIND] = 2) items GROUP BY items.albumID";

        /// <summary>
        /// 6/6P 
        /// Get custom album list
        /// </summary>
        public static string SQL_6x_GetCusAlbumPVTotalCount = "select items.[albumID] as albumID,items.[albumTitle] as albumTitle,items.[keyId] as keyId, count(items.ItemID) as total from (select Z_PK as albumID, ZTITLE as albumTitle,Z_14ASSETS as ItemID,ZKEYASSET as keyId from ZGENERICALBUM album left join Z_8ASSETS assets on assets.[Z_8ALBUMS] = album.[Z_PK] where album.[ZKIND] = 2) items GROUP BY items.albumID";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Get Camera Roll photo number 
        /// In 5(s/c),This number contains snapshot or timelapse, not contains video.
        /// </summary>
        public static string SQL_56x_GetCamPhotoCount1 = "select ZCACHEDCOUNT as totalCount from ZGENERICALBUM where ZKIND = 1000";

        /// <summary>
        /// 5S/5C 
        /// Get Camera Roll photo number .
        /// 2014-10-13 modified for searching Camera Roll photo count, left join to join, because found that photo delete not invoke album inner delete photo
        /// </summary>
        public static string SQL_5x_GetCamPhotoCount2 = "select count(*) as pvCount from ZADDITIONALASSETATTRIBUTES b INNER JOIN (select * from Z_6ASSETS where Z_6ALBUMS IN ( select Z_PK from ZGENERICALBUM where ZKIND = 1000)) a  on b.ZASSET = a.Z_11ASSETS";

        /// <summary>
        /// 6/6P 
        /// Get Camera Roll photo number .
        /// 2014-10-13 modified for searching Camera Roll photo count, left join to join, because found that photo delete not invoke album inner delete photo
        /// </summary>
        public static string SQL_6x_GetCamPhotoCount2 = "select count(*) as pvCount from ZADDITIONALASSETATTRIBUTES b INNER JOIN (select * from Z_8ASSETS where Z_8ALBUMS IN ( select Z_PK from ZGENERICALBUM where ZKIND = 1000)) a  on b.ZASSET = a.Z_14ASSETS";

        /// <summary>
        /// 5S/5C 
        /// up: get photo video total size 
        /// 2014-10-13 modified for searching Photo video total size, left join to join, because found that photo delete not invoke album inner delete photo
        /// </summary>
        public static string SQL_5x_GetPVTotalSize = "select SUM(b.ZORIGINALFILESIZE) AS totalSize from ZADDITIONALASSETATTRIBUTES b INNER join (select distinct Z_11ASSETS from Z_6ASSETS where Z_6ALBUMS IN ( select Z_PK from ZGENERICALBUM where ZKIND = 1000 OR ZKIND = 2)) a  on b.ZASSET = a.Z_11ASSETS";


        /// <summary>
        /// 6/6P 
        /// up: get photo video total size 
        /// 2014-10-13 modified for searching Photo video total size, left join to join, because found that photo delete not invoke album inner delete photo
        /// </summary>
        public static string SQL_6x_GetPVTotalSize = "select SUM(b.ZORIGINALFILESIZE) AS totalSize from ZADDITIONALASSETATTRIBUTES b INNER join (select distinct Z_14ASSETS from Z_8ASSETS where Z_8ALBUMS IN ( select Z_PK from ZGENERICALBUM where ZKIND = 1000 OR ZKIND = 2)) a  on b.ZASSET = a.Z_14ASSETS";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Get camera roll albumInfo
        /// 2014-10-13 modified for searching Camera Roll photo count, SQL_56x_GetCamPhotoCount1
        /// 2016-03-21 record top list album latest add item id
        /// </summary>
        public static string SQL_56x_GetCamInfo = "select a.[Z_PK] as Id,a.[ZTITLE] as Title ,a.[ZCACHEDCOUNT] as pvCount,a.[ZKEYASSET] as keyId from ZGENERICALBUM a where ZKIND = 1000";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Update cus albumName
        /// </summary>
        public static string SQL_56x_UpdateCusAlbumName = "update ZGENERICALBUM set ZTITLE = @title where Z_PK = @id";


        /// <summary>
        /// 5S/5C 
        /// Get photo list  of camera roll and cus album 
        /// </summary>
        public static string SQL_5x_GetPhotos = "select Z_PK as pID,ZFILENAME as name,ZDIRECTORY as path, ZSORTTOKEN as createTime,ZKIND as kind from ZGENERICASSET where Z_PK in (select Z_11ASSETS from Z_6ASSETS  where Z_6ALBUMS = @id) ";


        /// <summary>
        /// 6/6P 
        /// Get photo list  of camera roll and cus album 
        /// </summary>
        public static string SQL_6x_GetPhotos = "select Z_PK as pID,ZFILENAME as name,ZDIRECTORY as path, ZSORTTOKEN as createTime,ZKIND as kind from ZGENERICASSET where Z_PK in (select Z_14ASSETS from Z_8ASSETS  where Z_8ALBUMS = @id) ";


        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Get photo info data 
        /// </summary>
        public static string SQL_56x_GetPhotoInfo = "select a.Z_PK as photoID, a.ZHEIGHT as height, a.ZWIDTH as width, b.ZORIGINALFILESIZE as fileSize, ZSORTTOKEN as createTime, a.ZTHUMBNAILINDEX as thumbnailIndex, a.ZKIND as photoKind, a.ZDIRECTORY as path,a.ZFILENAME as name,a.ZTITLE as title, b.ZDURATION as duration from ZGENERICASSET a,ZADDITIONALASSETATTRIBUTES b where a.Z_PK = @id and b.ZASSET =@id";

        /// <summary>
        /// 4/4S/5A
        /// Get photo info data 
        /// </summary>
        public static string SQL_4x_GetPhotoInfo = "select a.primaryKey as photoId, a.type as photoKind,a.filename as name,a.duration as duration,a.title as title, a.captureTime as captureTime,a.width as width,a.height as height,a.thumbnailIndex as thumbnailIndex,a.directory as path,b.value as fileSize from Photo a left join PhotoExtras b on b.foreignKey = a.primaryKey where a.primaryKey = @id and b.identifier = 3";



        /// <summary>
        /// 4/4S/5A 
        /// Get database photo count (foreignKey field statistics items is not photo total number,because has had delete items,
        /// So according to Photo,PhotoAlbumToPhotoJoin==PhotoExtras check it is valid to one of the items)
        /// </summary>
        public static string SQL_4x_GetPhotosCount1 = "select Count(distinct foreignKey) as count from PhotoExtras";

        /// <summary>
        /// 4/4S/5A 
        /// Get database photo count (foreignKey field statistics items is not photo total number,because has had delete items,
        /// So according to Photo,PhotoAlbumToPhotoJoin==PhotoExtras check it is valid to one of the items)
        /// </summary>
        public static string SQL_4x_GetPhotosCount2 = "select count(*) as count from Photo";

        /// <summary>
        /// 4/4S/5A
        /// Get database photo count (foreignKey field statistics items is not photo total number,because has had delete items,
        /// So according to Photo,PhotoAlbumToPhotoJoin==PhotoExtras check it is valid to one of the items)
        /// </summary>
        public static string SQL_4x_GetPhotosCount3 = "select count(*) as count from PhotoAlbumToPhotoJoin";
        /// <summary>
        /// 4/4S/5A 
        /// Get database photo total size (fsize field statistics items is not photo total number,because has delete items，
        /// So according to Photo,PhotoAlbumToPhotoJoin==PhotoExtras check it is valid to one of the items)
        /// </summary>
        public static string SQL_4x_GetPhotoTotalSize = "select sum(value) as totalSize from PhotoExtras where identifier = 3";

        /// <summary>
        /// 4/4S/5A 
        /// Get camera roll albumInfo
        /// 2014-10-13 modified for searching Camera Roll photo count, SQL_4x_GetPhotosCount1
        /// </summary>
        public static string SQL_4x_GetCamInfo = "select primaryKey as albumID from PhotoAlbum where kind = 1000";


        /// <summary>
        /// 4/4S/5A 
        /// Get photo list  of camera roll and cus album 
        /// </summary>
        public static string SQL_4x_GetPhotos = "select primaryKey as photoId,filename as name,directory as path,captureTime,type from Photo";




        /// <summary>
        /// 5S/5C/5/6/6P 
        /// get GenericAlbumMax of Z_PRIMARYKEY in ITunes database 
        /// </summary>
        public static string SQL_56x_GetMaxZPKfromZGENERICALBUM = "SELECT MAX(Z_PK) AS maxAlbumId FROM ZGENERICALBUM";
        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Update album of ZGENERICALBUM in ITunes database 
        /// </summary>
        public static string SQL_56x_AddAlbum1 = "INSERT INTO ZGENERICALBUM(Z_PK,Z_ENT,Z_OPT,ZCACHEDCOUNT,ZCACHEDPHOTOSCOUNT,ZCACHEDVIDEOSCOUNT,ZKIND,ZPENDINGITEMSCOUNT,ZPENDINGITEMSTYPE,ZTITLE,ZUUID) VALUES(@albumId,@ent,1,0,0,0,2,0,0,@title,@guid)";
        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Add a album of Z_PRIMARYKEY in ITunes database
        /// </summary>
        public static string SQL_56x_AddAlbum2 = "UPDATE Z_PRIMARYKEY SET Z_MAX = Z_MAX +1 WHERE Z_NAME = \"GenericAlbum\"";


        /// <summary>
        /// 5S/5C/5 
        /// Get max fok of Z_5ALBUMLISTS in ITunes database 
        /// </summary>
        public static string SQL_5x_GetMaxFokFromZ_5ALBUMLISTS = "SELECT MAX(Z_FOK_5ALBUMS) AS maxFok FROM Z_5ALBUMLISTS";
        /// <summary>
        /// 6/6P 
        /// Get max fok of Z_7ALBUMLISTS in ITunes database 
        /// </summary>
        public static string SQL_6x_GetMaxFokFromZ_7ALBUMLISTS = "SELECT MAX(Z_FOK_7ALBUMS) AS maxFok FROM Z_7ALBUMLISTS";



        /// <summary>
        /// 5S/5C/5 
        /// Update album of Z_5ALBUMLISTS in ITunes database 
        /// </summary>
        public static string SQL_5x_AddAlbum3 = "INSERT INTO Z_5ALBUMLISTS(Z_5ALBUMS,Z_3ALBUMLISTS,Z_FOK_5ALBUMS) VALUES(@albumId,3,@maxFok)";
        /// <summary>
        /// 6/6P 
        /// Update album of Z_7ALBUMLISTS in ITunes database 
        /// </summary>
        public static string SQL_6x_AddAlbum3 = "INSERT INTO Z_7ALBUMLISTS(Z_7ALBUMS,Z_3ALBUMLISTS,Z_FOK_7ALBUMS) VALUES(@albumId,3,@maxFok)";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Delete a new album of ZGENERICALBUM in ITunes database
         /// </summary>
        public static string SQL_56x_DelAlbum1 = "delete from ZGENERICALBUM where Z_PK = @albumId";

        /// <summary>
        /// 5S/5C
        /// Delete a album of Z_6ASSETS in ITunes database
        /// </summary>
        public static string SQL_5x_DelAlbum2 = "delete from Z_6ASSETS where Z_6ALBUMS = @albumId";
        /// <summary>
        /// 6/6P
        /// Delete a album of Z_8ASSETS in ITunes database
        /// </summary>
        public static string SQL_6x_DelAlbum2 = "delete from Z_8ASSETS where Z_8ALBUMS = @albumId";


        /// <summary>
        /// 5S/5C/5
        /// Delete a album of Z_5ALBUMLISTS in ITunes database
        /// </summary>
        public static string SQL_5x_DelAlbum3 = "delete from Z_5ALBUMLISTS where Z_5ALBUMS = @albumId";
        /// <summary>
        /// 6/6P
        /// Delete a album of Z_7ALBUMLISTS in ITunes database
        /// </summary>
        public static string SQL_6x_DelAlbum3 = "delete from Z_7ALBUMLISTS where Z_7ALBUMS = @albumId";

        /// <summary>
        /// 5S/5C/5/6/6P
        /// Delete a album of GenericAlbum in Z_PRIMARYKEY in ITunes database 
        /// </summary>
        public static string SQL_56x_DelAlbum4 = "UPDATE Z_PRIMARYKEY SET Z_MAX = Z_MAX -1 WHERE Z_NAME = \"GenericAlbum\"";


        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Get Camera Roll id 
        /// </summary>
        public static string SQL_56x_GetCamId = "SELECT Z_PK AS camId FROM ZGENERICALBUM WHERE ZKIND = 1000";
        /// <summary>
        /// 5x
        /// Insert into photo info into mobilesync data
        /// </summary>
        public static string SQL_5x_InsertZADDITIONALATTRIBUTES_Photo = "INSERT INTO ZADDITIONALASSETATTRIBUTES(Z_PK, Z_ENT, Z_OPT, ZHIGHDYNAMICRANGETYPE, ZORIGINALFILESIZE, ZORIGINALHEIGHT, ZORIGINALORIENTATION, ZORIGINALWIDTH, ZASSET, Z11_ASSET, ZDURATION, ZORIGINALFILENAME, ZORIGINALPATH) VALUES(@photoId, 1, 1, 1, @fileSize, @height, 1, @width, @maxAsset, 12, 0 , @name, @location)";
        /// <summary>
        /// 6x
        /// Insert into photo info into mobilesync data
        /// </summary>
        public static string SQL_6x_InsertZADDITIONALATTRIBUTES_Photo = "INSERT INTO ZADDITIONALASSETATTRIBUTES(Z_PK, Z_ENT, Z_OPT, ZHIGHDYNAMICRANGETYPE, ZORIGINALFILESIZE, ZORIGINALHEIGHT, ZORIGINALORIENTATION, ZORIGINALWIDTH, ZASSET, Z14_ASSET, ZDURATION, ZORIGINALFILENAME, ZORIGINALPATH) VALUES(@photoId, 1, 2, 1, @fileSize, @height, 1, @width, @maxAsset, 15, 0 , @name, @location)";

        /// <summary>
        /// 5x
        /// Insert into video info into mobilesync data
        /// </summary>
        public static string SQL_5x_InsertZADDITIONALATTRIBUTES_Video = "INSERT INTO ZADDITIONALASSETATTRIBUTES(Z_PK, Z_ENT, Z_OPT, ZEMBEDDEDTHUMBNAILHEIGHT, ZEMBEDDEDTHUMBNAILLENGTH, ZEMBEDDEDTHUMBNAILOFFSET,ZEMBEDDEDTHUMBNAILWIDTH, ZORIGINALFILESIZE, ZORIGINALHEIGHT, ZORIGINALORIENTATION, ZORIGINALWIDTH, ZASSET, Z11_ASSET, ZDURATION, ZORIGINALFILENAME, ZORIGINALPATH) VALUES(@photoId, 1, 1, 0, 0, 0, 0, @fileSize, 0, 1, 0, @maxAsset, 12, @duration, @name, @location)";
        /// <summary>
        /// 6x
        /// Insert into video info into mobilesync data
        /// </summary>
        public static string SQL_6x_InsertZADDITIONALATTRIBUTES_Video = "INSERT INTO ZADDITIONALASSETATTRIBUTES(Z_PK, Z_ENT, Z_OPT, ZEMBEDDEDTHUMBNAILHEIGHT, ZEMBEDDEDTHUMBNAILLENGTH, ZEMBEDDEDTHUMBNAILOFFSET,ZEMBEDDEDTHUMBNAILWIDTH, ZORIGINALFILESIZE, ZORIGINALHEIGHT, ZORIGINALORIENTATION, ZORIGINALWIDTH, ZASSET, Z14_ASSET, ZDURATION, ZORIGINALFILENAME, ZORIGINALPATH) VALUES(@photoId, 1, 2, 0, 0, 0, 0, @fileSize, 0, 1, 0, @maxAsset, 15, @duration, @name, @location)";

        /// <summary>
        /// 5x
        /// Insert into photo infomation of ZGENERICASSET of ITunes 
        /// </summary>
        public static string SQL_5x_InsertZGENERICASSET = "INSERT INTO ZGENERICASSET(Z_PK,Z_ENT,Z_OPT,ZCOMPLETE,ZFLAGGED,ZHEIGHT,ZKIND,ZORIENTATION,ZSAVEDASSETTYPE,ZTHUMBNAILINDEX,ZWIDTH,ZADDITIONALATTRIBUTES,ZDATECREATED,ZMODIFICATIONDATE,ZSORTTOKEN,ZDIRECTORY,ZFILENAME,ZTITLE,ZUNIFORMTYPEIDENTIFIER,ZUUID) VALUES(@photoId,@ent,2,1,0,@height,@kind,1,3,@thumbIndex,@width,@maxAttributes,@createTime,@modifyTime,@time,@location,@name,@title,@format,@guid)";

        /// <summary>
        /// 6x
        /// Insert into photo infomation of ZGENERICASSET of ITunes 
        /// </summary>
        public static string SQL_6x_InsertZGENERICASSET = "INSERT INTO ZGENERICASSET(Z_PK,Z_ENT,Z_OPT,ZCOMPLETE,ZFLAGGED,ZHEIGHT,ZKIND,ZORIENTATION,ZSAVEDASSETTYPE,ZTHUMBNAILINDEX,ZWIDTH,ZADDITIONALATTRIBUTES,ZDATECREATED,ZMODIFICATIONDATE,ZSORTTOKEN,ZDIRECTORY,ZFILENAME,ZTITLE,ZUNIFORMTYPEIDENTIFIER,ZUUID,ZCLOUDPLACEHOLDERKIND) VALUES(@photoId,@ent,2,1,0,@height,@kind,1,3,@thumbIndex,@width,@maxAttributes,@createTime,@modifyTime,@time,@location,@name,@title,@format,@guid,0)";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Update camera roll album of ZGENERICALBUM in ITunes database 
        /// </summary>
        public static string SQL_56x_UpdateZGENERICALBUM_Photo = "UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT+1, ZCACHEDPHOTOSCOUNT = ZCACHEDPHOTOSCOUNT+1,Z_OPT = Z_OPT+1  where ZKIND = 1000 OR ZKIND = 1504";
        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Update camera roll album of ZGENERICALBUM in ITunes database 
        /// </summary>
        public static string SQL_56x_UpdateZGENERICALBUM_Video = "UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT+1, ZCACHEDVIDEOSCOUNT = ZCACHEDVIDEOSCOUNT+1,Z_OPT =Z_OPT+1  where ZKIND = 1000 OR ZKIND = 1504";
        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Update camera roll album of ZGENERICALBUM in ITunes database 
        /// </summary>
        public static string SQL_56x_UpdateZGENERICALBUM = "UPDATE ZGENERICALBUM SET ZKEYASSET = @maxPhotoId WHERE ZKIND = 1000 OR ZKIND = 1504";
        /// <summary>
        /// 5S/5C/5/6/6P 
        ///  Update Z_PRIMARYKEY of ITunes database 
        /// </summary>
        public static string SQL_56x_UpdateZPRIMARYKEY = "UPDATE Z_PRIMARYKEY SET Z_MAX = Z_MAX+1 WHERE Z_NAME = \"AdditionalAssetAttributes\" OR Z_NAME =\"GenericAsset\"";

        /// <summary>
        /// 5S/5C/5 Update 
        /// Get max fok of Z_6ASSETS in ITunes database
        /// </summary>
        public static string SQL_5x_GetMaxFok = "SELECT MAX(Z_FOK_11ASSETS) AS maxFok FROM Z_6ASSETS WHERE Z_6ALBUMS = @albumId";
        /// <summary>
        ///6/6P Update 
        /// Get max fok of Z_8ASSETS in ITunes database
        /// </summary>
        public static string SQL_6x_GetMaxFok = "SELECT MAX(Z_FOK_14ASSETS) AS maxFok FROM Z_8ASSETS WHERE Z_8ALBUMS = @albumId";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Get another id of Camera Roll through type 1504 in ITunes database 
        /// </summary>
        public static string SQL_56x_GetAnotherCamID = "SELECT Z_PK as Id FROM ZGENERICALBUM WHERE ZKIND = 1504";
        /// <summary>
        /// 5S/5C/5 Update 
        /// relation between photo and album 
        /// </summary>
        public static string SQL_5x_InsertZ6ASSETS = "INSERT INTO Z_6ASSETS(Z_6ALBUMS, Z_11ASSETS, Z_FOK_11ASSETS) VALUES(@albumId, @photoId, @max)";
        /// <summary>
        /// 6/6P Update
        /// relation between photo and album 
        /// </summary>
        public static string SQL_6x_InsertZ6ASSETS = "INSERT INTO Z_8ASSETS(Z_8ALBUMS, Z_14ASSETS, Z_FOK_14ASSETS) VALUES(@albumId, @photoId, @max)";

        /// <summary>
        /// 5S/5C/5 
        /// Get fok from Z_6ASSETS in ITunes database
        /// </summary>
        public static string SQL_5x_GetFokByPhotoId = "SELECT DISTINCT Z_FOK_11ASSETS as fok FROM Z_6ASSETS WHERE Z_11ASSETS = @photoId";
        /// <summary>
        /// 6/6P
        /// Get fok from Z_8ASSETS in ITunes database
        /// </summary>
        public static string SQL_6x_GetFokByPhotoId = "SELECT DISTINCT Z_FOK_14ASSETS as fok FROM Z_8ASSETS WHERE Z_14ASSETS = @photoId";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Update keyassets for Album1 in IOS Mobilesync database 
        /// </summary>
        public static string SQL_56x_UpdateZGENERICALBUMbyId_Photo = "UPDATE ZGENERICALBUM SET ZKEYASSET = @asset WHERE Z_PK = @albumId";
        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Update keyassets for Album1 in IOS Mobilesync database 
        /// </summary>
        public static string SQL_56x_UpdateZGENERICALBUMbyId_Video = "UPDATE ZGENERICALBUM SET ZKEYASSET = @asset WHERE Z_PK = @albumId";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Update counts of Album1 by Id in IOS Mobilesync database 
        /// </summary>
        public static string SQL_56x_UpdateZGENERICALBUMbyId_Photo_NoFirst = "UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT+1, ZCACHEDPHOTOSCOUNT = ZCACHEDPHOTOSCOUNT+1,Z_OPT = Z_OPT+1 WHERE Z_PK = @albumId";
        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Update counts of Album1 by Id in IOS Mobilesync database 
        /// </summary>
        public static string SQL_56x_UpdateZGENERICALBUMbyId_Video_NoFirst = "UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT+1, ZCACHEDVIDEOSCOUNT = ZCACHEDVIDEOSCOUNT+1,Z_OPT = Z_OPT+1 WHERE Z_PK = @albumId";

        /// <summary>
        /// 5S/5C/5 
        /// Delete in Z_6ASSETS ITunes database
        /// </summary>
        public static string SQL_5x_DelFromZ6ASSETS = "DELETE FROM Z_6ASSETS WHERE Z_11ASSETS = @photoId";
        /// <summary>
        /// 6/6P
        /// Delete in Z_8ASSETS ITunes database
        /// </summary>
        public static string SQL_6x_DelFromZ6ASSETS = "DELETE FROM Z_8ASSETS WHERE Z_14ASSETS = @photoId";
        /// <summary>
        /// 5S/5C/5 
        /// Get albumId  from Z_6ASSETS ITunes database through photoId 
        /// </summary>
        public static string SQL_5x_GetAlbumIDFromZ6ASSETS = "SELECT Z_6ALBUMS AS albumId FROM Z_6ASSETS WHERE Z_11ASSETS = @photoId";
        /// <summary>
        /// 6/6P
        /// Get albumId  from Z_8ASSETS ITunes database through photoId 
        /// </summary>
        public static string SQL_6x_GetAlbumIDFromZ6ASSETS = "SELECT Z_8ALBUMS AS albumId FROM Z_8ASSETS WHERE Z_14ASSETS = @photoId";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Delete in ZADDITIONALATTRIBUTES by Id  ITunes database
        /// </summary>
        public static string SQL_56x_DelFromZADDITONAL = "DELETE FROM ZADDITIONALASSETATTRIBUTES WHERE ZASSET = @photoId";
        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Delete in ZGENERICASSET by photo Id  ITunes database
        /// </summary>
        public static string SQL_56x_DelFromZGENERICASSETbyPhotoId = "DELETE FROM ZGENERICASSET WHERE Z_PK =@photoId";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Update counts of Album1 by Id in IOS Mobilesync database 
        /// </summary>
        public static string SQL_56x_UpdateZGENERICALBUMbyPK_Photo = "UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT-1, ZCACHEDPHOTOSCOUNT = ZCACHEDPHOTOSCOUNT-1 WHERE Z_PK = @albumId ";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Update counts of Album1 by Id in IOS Mobilesync database 
        /// </summary>
        public static string SQL_56x_UpdateZGENERICALBUMbyPK_Video = "UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT-1, ZCACHEDVIDEOSCOUNT = ZCACHEDVIDEOSCOUNT-1 WHERE Z_PK = @albumId ";

        /// <summary>
        /// 5S/5C/5 
        /// Delete in Z_6ASSETS by double ID in IOS Mobilesync database
        /// </summary>
        public static string SQL_5x_DelFromZ6ASSETSbyDoubleID = "DELETE FROM Z_6ASSETS WHERE Z_11ASSETS = @photoId AND Z_6ALBUMS = @albumId";
        /// <summary>
        /// 6/6P
        /// Delete in Z_8ASSETS by double ID in IOS Mobilesync database
        /// </summary>
        public static string SQL_6x_DelFromZ6ASSETSbyDoubleID = "DELETE FROM Z_8ASSETS WHERE Z_14ASSETS = @photoId AND Z_8ALBUMS = @albumId";


        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Update key items of ZGENERICALBUM  ITunes database
        /// </summary>
        public static string SQL_56x_UpdateZKEYASSETfromZGENERICALBUM = "UPDATE ZGENERICALBUM SET ZKEYASSET = @maxPhotoId WHERE Z_PK = @albumId";

        /// <summary>
        /// 5S/5C/5 
        /// Update Z_11ASSET of ZGENERICALBUM  ITunes database
        /// </summary>
        public static string SQL_5x_UpdateZKEYASSET_albumTable1 = "UPDATE ZGENERICALBUM SET ZKEYASSET = null,Z11_KEYASSET = null WHERE Z_PK = @albumId";
        /// <summary>
        /// 6/6P 
        /// Update Z_14ASSET of ZGENERICALBUM  ITunes database
        /// </summary>
        public static string SQL_6x_UpdateZKEYASSET_albumTable1 = "UPDATE ZGENERICALBUM SET ZKEYASSET = null,Z14_KEYASSET = null WHERE Z_PK = @albumId";


        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Get key items of ZGENERICALBUM  ITunes database
        /// </summary>
        public static string SQL_56x_GetZKEYASSETbyAlbumId = "SELECT ZKEYASSET AS key FROM ZGENERICALBUM WHERE Z_PK = @albumId";

        /// <summary>
        /// 5S/5C/5 
        /// Fok in  Z_6ASSETS   max id ITunes database
        /// </summary>
        public static string SQL_5x_GetMaxPhotoIdFromZ_6ASSETS = "SELECT MAX(Z_11ASSETS) AS maxPhotoId FROM Z_6ASSETS WHERE Z_6ALBUMS = @albumId";
        /// <summary>
        /// 6/6P
        /// Fok in  Z_8ASSETS   max id ITunes database
        /// </summary>
        public static string SQL_6x_GetMaxPhotoIdFromZ_6ASSETS = "SELECT MAX(Z_14ASSETS) AS maxPhotoId FROM Z_8ASSETS WHERE Z_8ALBUMS = @albumId";

        /// <summary>
        /// 5S/5C/5 
        /// Update Z11_KEYASSET  ITunes database
        /// </summary>
        public static string SQL_5x_UpdateZ11KEYASSET = "UPDATE ZGENERICALBUM SET Z11_KEYASSET = 12 WHERE ZKIND=1000 OR ZKIND = 1504";
        /// <summary>
        /// 6/6P 
        /// Update Z14_KEYASSET  ITunes database
        /// </summary>
        public static string SQL_6x_UpdateZ11KEYASSET = "UPDATE ZGENERICALBUM SET Z14_KEYASSET = 15 WHERE ZKIND=1000 OR ZKIND = 1504";

        /// <summary>
        /// 5S/5C/5 
        /// Update Z11_ASSET  in cus album ITunes database
        /// </summary>
        public static string SQL_5x_UpdateCusAlbumZ11ASSET = "UPDATE ZGENERICALBUM SET Z11_KEYASSET = 12 WHERE Z_PK = @albumId";
        /// <summary>
        /// 6/6P 
        /// Update Z14_ASSET  in cus album ITunes database
        /// </summary>
        public static string SQL_6x_UpdateCusAlbumZ11ASSET = "UPDATE ZGENERICALBUM SET Z14_KEYASSET = 15 WHERE Z_PK = @albumId";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// Number of photos in Album by Id in ITunes database
        /// </summary>
        public static string SQL_56x_GetCusAlbumPhotoCountById = "SELECT ZCACHEDCOUNT as totalCount1 FROM ZGENERICALBUM WHERE Z_PK = @albumId";

        /// <summary>
        /// 5S/5C/5 
        /// Number of photos in Album by Id in ITunes database
        /// </summary>
        public static string SQL_5x_GetCusAlbumPhotoCountById = "SELECT COUNT(Z_11ASSETS) as totalCount2 FROM Z_6ASSETS WHERE Z_6ALBUMS = @albumId";
        /// <summary>
        /// 6/6P
        /// Number of photos in Album by Id in ITunes database
        /// </summary>
        public static string SQL_6x_GetCusAlbumPhotoCountById = "SELECT COUNT(Z_14ASSETS) as totalCount2 FROM Z_8ASSETS WHERE Z_8ALBUMS = @albumId";


        /// <summary>
        /// 5S/5C/5/6/6P 
        /// AssetAttributeMax   in Z_PRIMARYKEY  ITunes database
        /// </summary>
        public static string SQL_56x_GetPhotoId_NameFromZPK_ZGALBUM = "SELECT a.Z_MAX AS assetAttributeMax , b.Z_OPT AS photoNameToInt FROM Z_PRIMARYKEY a, ZGENERICALBUM b WHERE a.Z_NAME =\"AdditionalAssetAttributes\" AND b.ZKIND = 1000";

        /// <summary>
        /// 5S/5C/5/6/6P 
        /// AssetMax  in Z_PRIMARYKEY  ITunes database
        /// </summary>
        public static string SQL_56x_GetPhotoId_NameFromZPK_ZGALBUM2 = "SELECT Z_MAX AS assetMax FROM Z_PRIMARYKEY WHERE Z_NAME = \"GenericAsset\"";
    }
}

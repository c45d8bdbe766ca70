/*
 * Declares data-access contracts for a device's photo library and message database. Most IPhotoDao
 * members come in pairs, and one of each pair also takes a SqliteHelper, the type GetSqliteHelper
 * returns, so several operations can run through one helper. AddAlbum, AddPhotoToAlbum,
 * RemovePhotoFromAlbum, AddPhoto and DeletePhoto exist only in that form, and CreateNewId only
 * without it. Methods returning Boolean hand their data back through out parameters.
 */
using System;

using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public interface IPhotoDao
    {
        string DBPath { get; }
        SqliteHelper GetSqliteHelper();
        Boolean GetPhotoCount(out int count);
        Boolean GetPhotoCount(out int count, SqliteHelper sqliteHelper);
        Boolean GetPhotoSize(out Int64 size);
        Boolean GetPhotoSize(out Int64 size, SqliteHelper sqliteHelper);
        /// <summary>
        /// The overload without a helper returns IAlbumInfo[], while the one taking a SqliteHelper
        /// returns the concrete AlbumInfo5[].
        /// </summary>
        IAlbumInfo[] GetAlbums();
        AlbumInfo5[] GetAlbums(SqliteHelper sqliteHelper);
        AlbumInfo5 GetAlbum(int id);
        AlbumInfo5 GetAlbum(int id, SqliteHelper sqliteHelper);
        AlbumInfo5 GetAlbum(Byte[] id);
        AlbumInfo5 GetAlbum(Byte[] id, SqliteHelper sqliteHelper);
        Boolean EditAlbum(int albumId, string title);
        Boolean EditAlbum(int albumId, string title, SqliteHelper sqliteHelper);
        Boolean DeleteAlbum(int albumId, SqliteHelper sqliteHelper);
        Boolean DeleteAlbum(int albumId);
        Boolean AddAlbum(String title, out AlbumInfo5 album, SqliteHelper sqliteHelper);
        Boolean AddPhotoToAlbum(int photoId, int albumId, SqliteHelper sqliteHelper);
        Boolean RemovePhotoFromAlbum(int photoId, int albumId, SqliteHelper sqliteHelper);
        Boolean CreateNewId(out int photoId);
        Boolean AddPhoto(int id, out PhotoInfo5 photo, SqliteHelper sqliteHelper);
        Boolean DeletePhoto(int id, SqliteHelper sqliteHelper);
        PhotoInfo5[] GetPhotos(int albumId);
        PhotoInfo5[] GetPhotos(int albumId, SqliteHelper sqliteHelper);
        PhotoInfo5[] GetPhotos(AssetType assetType, SqliteHelper sqliteHelper);
        PhotoInfo5 GetPhoto(int id);
        PhotoInfo5 GetPhoto(Byte[] id);
        PhotoInfo5 GetPhoto(int id, SqliteHelper sqliteHelper);
        PhotoInfo5 GetPhoto(Byte[] id, SqliteHelper sqliteHelper);
        PrimaryKey GetPrimaryKeyByName(string name, SqliteHelper sqliteHelper);
    }

    public interface ISMSDBDao
    {
        int GetSMSCount();
        Int64 GetSMSSize();

        String SmsDBPath { get; }

        SmsDBThread[] GetThreads();
        /// <summary>
        /// A thread is looked up by id, room name and service together, and GetThreadItems takes
        /// the same three values.
        /// </summary>
        SmsDBThread GetThread(int id, String roomname, SmsDBServiceType service);
        SmsDBItem[] GetThreadItems(int threadId, String roomname, SmsDBServiceType service);
        SmsDBItem[] GetItems();
        SmsDBItem GetItem(int id);
    }
}

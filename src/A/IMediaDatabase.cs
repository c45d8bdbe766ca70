/*
 * A disposable media database queried per category for record counts and records. It also returns
 * playlists, smart playlists and albums, and gives playlist membership as item ids. CreateReader
 * hands out an IMediaRecordReader that offers a subset of these lookups.
 */
using System;
using System.Collections.Generic;
namespace A {
    internal interface IMediaDatabase : IDisposable {
        bool IsOpen {
            get;
        }
        int CountRecords(ZALRELIN.Device.MediaCategoryType category);
        ICollection<JEF.MediaRecord> GetRecords(ZALRELIN.Device.MediaCategoryType category);
        ICollection<NKF.MKF> GetPlaylists();
        ICollection<NKF.MKF> GetSmartPlaylists();
        ICollection<BMF.AMF> GetAlbums();
        BMF.AMF GetAlbum(long albumId);
        ICollection<long> GetPlaylistItemIds(long playlistId);
        long GetDatabaseId();
        JEF.MediaRecord GetRecord(long recordId);
        IMediaRecordReader CreateReader();
    }
}

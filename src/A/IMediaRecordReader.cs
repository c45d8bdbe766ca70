/*
 * A lookup-only subset of IMediaDatabase: one record by id, records per category, albums, and
 * playlist item ids.
 */
using System.Collections.Generic;
namespace A {
    internal interface IMediaRecordReader {
        JEF.MediaRecord GetRecord(long recordId);
        ICollection<JEF.MediaRecord> GetRecords(ZALRELIN.Device.MediaCategoryType category);
        ICollection<BMF.AMF> GetAlbums();
        ICollection<long> GetPlaylistItemIds(long playlistId);
    }
}

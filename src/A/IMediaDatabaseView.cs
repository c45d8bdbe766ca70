/*
 * IMediaDatabase.GetView returns this narrower interface, which offers only four of the database's
 * lookups by id, category or artist.
 */
using APF;
using JXF;
using ZALRELIN.Device;
using System.Collections.Generic;

namespace A {
	internal interface IMediaDatabaseView {
		MediaRecord GetMediaRecord(long fileId);

		ICollection<MediaRecord> GetMediaRecords(MediaCategoryType category);

		ICollection<IXF> GetSmartPlaylists();

		ICollection<long> GetAlbumIds(long artistId);
	}
}

using APF;
using TVF;
using JXF;
using ZALRELIN.Device;
using System.Collections.Generic;

namespace A {
	/// <summary>
	/// Represents a database of media files.
	/// </summary>
	internal interface IMediaDatabase : System.IDisposable {
		/// <summary>
		/// Gets a value indicating whether the database is valid.
		/// </summary>
		bool IsValid {
			// Check this before querying, since the queries below do not report an invalid
			// database themselves.
			get;
		}

		/// <summary>
		/// Gets the number of media files for a given media category.
		/// </summary>
		/// <param name="category">The <see cref="MediaCategoryType"/>.</param>
		/// <returns>The number of media files matching the category.</returns>
		int GetMediaCount(MediaCategoryType category);

		/// <summary>
		/// Gets all the media files for a given media category.
		/// </summary>
		/// <param name="category">The <see cref="MediaCategoryType"/>.</param>
		/// <returns>A collection containing all media files matching the category.</returns>
		ICollection<MediaRecord> GetMediaRecords(MediaCategoryType category);

		/// <summary>
		/// Gets all the playlists.
		/// </summary>
		/// <returns>A collection containing all playlists.</returns>
		ICollection<SVF> GetPlaylists();

		/// <summary>
		/// Gets the playlists which are capable of child playlists.
		/// </summary>
		/// <returns>A collection containing the playlists that are capable of child playlists.</returns>
		ICollection<SVF> GetParentPlaylists();

		/// <summary>
		/// Gets all the smart playlists.
		/// </summary>
		/// <returns>A collection containing all smart playlists.</returns>
		ICollection<IXF> GetSmartPlaylists();

		/// <summary>
		/// Gets the smart playlist for a given playlist.
		/// </summary>
		/// <param name="playlistId">The id of the playlist.</param>
		/// <returns>The smart playlist of the requested playlist.</returns>
		IXF GetSmartPlaylist(long playlistId);

		/// <summary>
		/// Gets the album ids from a given album artist id.
		/// </summary>
		/// <param name="artistId">The id of the album artist.</param>
		/// <returns>A collection containing the ids of the albums from a given artist.</returns>
		ICollection<long> GetAlbumIds(long artistId);

		/// <summary>
		/// Gets the id of the top level playlist.
		/// </summary>
		/// <returns>The id of the playlist.</returns>
		long GetTopLevelPlaylistId();

		/// <summary>
		/// Gets a media file with a given id.
		/// </summary>
		/// <param name="fileId">The id of the file.</param>
		/// <returns>The <see cref="MediaRecord"/> with the given id.</returns>
		MediaRecord GetMediaRecord(long fileId);

		/// <summary>
		/// Returns the read-only subset of lookups; the view's lifetime relative to Dispose is not
		/// defined here.
		/// </summary>
		IMediaDatabaseView GetView();
	}
}

/*
 * Read-side contract for a media database: callers check Exists, query media by category, albums,
 * artists and playlists, and dispose it when done. GetMediaDict returns an IMediaDBDict offering
 * only the media, playlist and playlist-membership lookups, without counts, albums, artists or
 * artwork ids.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Medias;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Medias
{
	interface IMediaDB : IDisposable
	{
		bool Exists { get; }

		int GetMediaCount(MediaCategoryType types);
		ICollection<PlayableMedia.MediaRecord> GetMedias(MediaCategoryType types);
		ICollection<MusicCategory.CategoryRecord> GetAlbums();
		ICollection<MusicCategory.CategoryRecord> GetArtists();
		ICollection<Playlist.PlaylistRecord> GetPlaylists();

		Playlist.PlaylistRecord GetPlaylist(long playlistId);

		ICollection<long> GetPlaylistMediaIds(long playlistId);
		long GetMaxArtworkId();

		PlayableMedia.MediaRecord GetMedia(long mediaId);

		IMediaDBDict GetMediaDict();
	}

	interface IMediaDBDict
	{
		PlayableMedia.MediaRecord GetMedia(long mediaId);
		ICollection<PlayableMedia.MediaRecord> GetMedias(MediaCategoryType types);

		ICollection<Playlist.PlaylistRecord> GetPlaylists();

		ICollection<long> GetPlaylistMediaIds(long playlistId);
	}
}

/*
 * Reads a device's media library from an SQLite database file and turns its rows into the
 * program's record objects: media items, albums, artists, playlists and playlist membership. The
 * constructor captures the device version once, and most queries pick an SQL variant from that
 * version. Each query goes through the GWD object opened on the database path, which fills private
 * row classes; each row's CopyTo then copies its columns onto a program record. ItemRow works out
 * category and media type from the stored type code, falling back to the kind code. CachedLibrary
 * loads every item once, keys it by sync id or item id, and forwards playlist calls to its source.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace A
{
	internal class RHF : EFF, IDisposable
	{
		/// <summary>
		/// The device this library belongs to. FB reads the version from it again on each call,
		/// instead of using the captured version field.
		/// </summary>
		private YEB device;

		/// <summary>
		/// The device version, captured once in the constructor. Item, count and next-id queries
		/// choose their SQL variant from it, so a version change after construction is not picked
		/// up.
		/// </summary>
		private Version version;

		private string databasePath;

		/// <summary>
		/// Opened in the constructor and released only through Dispose; the finalizer path does not
		/// touch it.
		/// </summary>
		private GWD database;

		private const string CountAllItemsSql = "select count(*) as count from item";

		/// <summary>
		/// The {0} placeholder takes an already joined list of numeric media-type codes, such as
		/// the output of JoinMediaTypes.
		/// </summary>
		private const string CountItemsByTypeSql = "select count(*) as count from item where media_type in ({0})";

		private const string MediaTypeFilterSql = " where item.media_type in ({0})";

		private const string ItemIdFilterSql = " where item.item_pid = @id";

		/// <summary>
		/// Matches either the local item id or the store sync id, so one parameter value can find
		/// an item by either key.
		/// </summary>
		private const string ItemOrSyncIdFilterSql = " where item.item_pid = @id or item_store.sync_id=@id";

		private const string SyncIdFilterSql = " where item_store.sync_id = @id ";

		private const string ContainerSelectSql = "select container.container_pid, container.parent_pid, container.date_created, container.description, container.name, container.smart_is_folder, container.smart_is_dynamic, container.smart_is_genius, container.is_hidden, container.date_modified, container.has_been_shuffled, container.is_reversed , container.play_order, container.shuffle_items, container.smart_criteria, container.album_field_order, container.distinguished_kind, container.store_cloud_id from container ";

		/// <summary>
		/// Same columns as ContainerSelectSql, sorted by the container's name_order column instead
		/// of leaving the order to the database.
		/// </summary>
		private const string ContainerSelectOrderedSql = "select container.container_pid, container.parent_pid, container.date_created, container.description, container.name, container.smart_is_folder, container.smart_is_dynamic, container.smart_is_genius, container.is_hidden, container.date_modified, container.has_been_shuffled, container.is_reversed , container.play_order, container.shuffle_items, container.smart_criteria, container.album_field_order, container.distinguished_kind, container.store_cloud_id from container  order by container.name_order ASC";

		private const string ContainerByIdSql = "select container.container_pid, container.parent_pid, container.date_created, container.description, container.name, container.smart_is_folder, container.smart_is_dynamic, container.smart_is_genius, container.is_hidden, container.date_modified, container.has_been_shuffled, container.is_reversed , container.play_order, container.shuffle_items, container.smart_criteria, container.album_field_order, container.distinguished_kind, container.store_cloud_id from container  where container.container_pid = @id";

		private const string ContainerItemIdsSql = "select item_pid from container_item where container_pid = @id";

		private const string ContainerItemsDataSql = "select container_items.item_pid_data as itemsdata from container_items where container_items.container_pid = @id";

		private const string ItemExtraCountSql = "select count(*) from item_extra where item_pid = @pid";

		private const string AlbumSelectSql = "select album.album_pid as id, album.album as name, album.feed_url as feedurl from album";

		private const string ArtistSelectSql = "select item_artist.item_artist_pid as id, item_artist.item_artist as name from item_artist";

		private const string ArtworkInfoSelectSql = "select cache_id as id,format_id as format_id,offset as offset,length as length,extra_length as extra_length, sub_rect_width as width,sub_rect_height as height,sub_rect_origin_x as x, sub_rect_origin_y as y from artwork_info ";

		private const string ArtworkInfoByIdSql = "select cache_id as id,format_id as format_id,offset as offset,length as length,extra_length as extra_length, sub_rect_width as width,sub_rect_height as height,sub_rect_origin_x as x, sub_rect_origin_y as y from artwork_info  where cache_id = @id and format_id = @formatid";

		/// <summary>
		/// Takes the largest absolute cache id, looking only at ids whose text is shorter than 10
		/// characters.
		/// </summary>
		private const string MaxArtworkCacheIdSql = "select max(abs(cache_id)) as [id] from artwork_info where length(cache_id) < 10";

		/// <summary>
		/// Same pattern as the cache-id maximum, applied to artwork tokens.
		/// </summary>
		private const string MaxArtworkTokenSql = "select max(abs(artwork_token)) as [id] from artwork where length(artwork_token) < 10";

		private const string ItemArtworkSql = "select artwork.artwork_token as id, artwork.relative_path as path from artwork left join item_artwork on artwork.artwork_token = item_artwork.best_artwork_token where item_artwork.item_pid = @id";

		/// <summary>
		/// Left joins keep every item row even when its extra, store, video, playback, stats or
		/// artwork rows are missing, so the joined columns can come back empty. The artwork_info
		/// join also filters on one fixed format id, so at most one format's offset and length is
		/// attached.
		/// </summary>
		private const string ItemSelectSql = " select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id,item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item_extra.artwork_cache_id as artwork_id,  item_extra.date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , item_extra.is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate , item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, location_kind.kind as location_kind, album_artist.album_artist ,artwork_info.format_id as artwork_format_id, artwork_info.offset as artwork_offset, artwork_info.length as artwork_length from item left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on  item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on item.genre_id =genre.genre_id left join item_stats on item.item_pid = item_stats.item_pid left join category on item_extra.category_id = category.category_id left join composer on item.composer_pid = composer.composer_pid left join location_kind on item_extra.location_kind_id = location_kind.location_kind_id left join artwork_info on item_extra.artwork_cache_id=artwork_info.cache_id and artwork_info.format_id=268500717 ";

		/// <summary>
		/// Identical to ItemSelectSql except for the extra item.is_video column, which ItemRow
		/// reads into its is_video field.
		/// </summary>
		private const string ItemSelectWithVideoSql = " select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id, item.is_video,item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item_extra.artwork_cache_id as artwork_id,  item_extra.date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , item_extra.is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate , item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, location_kind.kind as location_kind, album_artist.album_artist ,artwork_info.format_id as artwork_format_id, artwork_info.offset as artwork_offset, artwork_info.length as artwork_length from item left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on  item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on item.genre_id =genre.genre_id left join item_stats on item.item_pid = item_stats.item_pid left join category on item_extra.category_id = category.category_id left join composer on item.composer_pid = composer.composer_pid left join location_kind on item_extra.location_kind_id = location_kind.location_kind_id left join artwork_info on item_extra.artwork_cache_id=artwork_info.cache_id and artwork_info.format_id=268500717 ";

		/// <summary>
		/// Artwork comes from item_artwork and the artwork table as a token and relative path, not
		/// from artwork_info offsets. is_podcast and is_itunes_u are fixed at 0.
		/// </summary>
		private const string ItemSelectArtworkSql = "select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id, 0 as is_podcast, 0 as is_itunes_u,item_artwork.best_artwork_token as artwork_id, item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item_extra.date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , item_extra.is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate, item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, album_artist.album_artist, artwork.relative_path as artwork_path from item left join item_artwork on item.item_pid = item_artwork.item_pid  left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on genre.genre_id = item.genre_id left join item_stats on item_stats.item_pid = item.item_pid left join category on category.category_id = item_extra.category_id left join composer on composer.composer_pid = item.composer_pid left join artwork on item_artwork.best_artwork_token=artwork.artwork_token ";

		/// <summary>
		/// Artwork is joined through artwork_token on entity_pid. date_created is read from
		/// item.date_added, and is_compilation is fixed at 0, so every row shaped by this select
		/// has is_compilation false.
		/// </summary>
		private const string ItemSelectArtworkTokenSql = "select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id, 0 as is_podcast, 0 as is_itunes_u,artwork.artwork_token as artwork_id, item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item.date_added as date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , 0 as is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate, item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, album_artist.album_artist, artwork.relative_path as artwork_path from item left join artwork_token on item.item_pid = artwork_token.entity_pid  left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on genre.genre_id = item.genre_id left join item_stats on item_stats.item_pid = item.item_pid left join category on category.category_id = item_extra.category_id left join composer on composer.composer_pid = item.composer_pid left join artwork on  artwork_token.artwork_token=artwork.artwork_token ";

		private const string GroupByItemSql = " group by item.item_pid ";

		/// <summary>
		/// Store fields are read from item_extra here. sync_id is the item's own pid and
		/// purchase_history_id is 0, so for a row shaped by this select with a nonzero pid,
		/// ItemRow.CopyTo sets Source to UGF.I.
		/// </summary>
		private const string LegacyItemSelectSql = "select item.item_pid, item.media_type, item.disc_number , item.track_number ,item.base_location_id, item.item_pid as sync_id, 0 as purchase_history_id, 0 as account_id, item.album_pid, item.item_artist_pid, item.genre_id, item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms,  item_extra.artwork_cache_id as artwork_id,  item_extra.date_created,item_extra.date_modified , item_extra.date_released, item_extra.date_purchased, item_extra.feed_url, item_extra.season_number, item_extra.is_podcast, item_extra.is_itunes_u, item_extra.file_size, item_extra.grouping, item_extra.sample_rate, item_extra.bit_rate , item_extra.episode_id, item_extra.disc_count, item_extra.track_count, item_extra.store_kind, item_extra.media_kind , item_extra.is_compilation , item_extra.year ,item_extra.relative_volume, item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, location_kind.kind as location_kind, album_artist.album_artist ,artwork_info.format_id as artwork_format_id, artwork_info.offset as artwork_offset, artwork_info.length as artwork_length from item left join item_extra on item.item_pid = item_extra.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on genre.genre_id = item.genre_id left join item_stats on item_stats.item_pid = item.item_pid left join category on category.category_id = item.category_id left join composer on composer.composer_pid = item.composer_pid left join location_kind on location_kind.location_kind_id = item.location_kind_id left join artwork_info on item_extra.artwork_cache_id=artwork_info.cache_id  and artwork_info.format_id=24510838";

		public RHF(YEB device, string databasePath)
		{
			this.device = device;
			this.version = device.I.I;
			this.databasePath = databasePath;
			this.database = new GWD(databasePath);
		}

		/// <summary>
		/// Runs only if Dispose was never called. It passes false, so JB does not touch the
		/// database object from the finalizer thread.
		/// </summary>
		~RHF()
		{
			JB(false);
		}

		/// <summary>
		/// Releases the database object and suppresses the finalizer, which would otherwise call
		/// JB(false) again later for no effect.
		/// </summary>
		public void Dispose()
		{
			JB(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Calls db.I() only for an explicit dispose with a non-null database; with disposing false
		/// nothing is done. The field is copied into a local before the null check and the call.
		/// </summary>
		protected virtual void JB(bool disposing)
		{
			GWD db = this.database;
			if (disposing && db != null)
			{
				db.I();
			}
		}

		/// <summary>
		/// True when a file exists at the database path at the time of the call; repeated reads can
		/// differ if the file is created or removed in between.
		/// </summary>
		public bool I
		{
			get
			{
				return File.Exists(this.databasePath);
			}
		}

		/// <summary>
		/// Each category flag is tested on its own, so a combined category returns the union of
		/// codes. For example, Audio|Podcast gives [Music 8, Podcast 32, PodcastAlt 4096,
		/// PodcastVideo 6144]. A category with none of the tested bits gives an empty array.
		/// </summary>
		private RHF.ItemMediaType[] GetMediaTypes(ZALRELIN.Device.MediaCategoryType category)
		{
			List<RHF.ItemMediaType> list = new List<RHF.ItemMediaType>();
			if ((category & ZALRELIN.Device.MediaCategoryType.Audio) == ZALRELIN.Device.MediaCategoryType.Audio)
			{
				list.Add(RHF.ItemMediaType.Music);
			}
			if ((category & ZALRELIN.Device.MediaCategoryType.Video) == ZALRELIN.Device.MediaCategoryType.Video)
			{
				list.Add(RHF.ItemMediaType.HomeVideo);
				list.Add(RHF.ItemMediaType.HomeVideoAlt);
			}
			if ((category & ZALRELIN.Device.MediaCategoryType.Movie) == ZALRELIN.Device.MediaCategoryType.Movie)
			{
				list.Add(RHF.ItemMediaType.Movie);
			}
			if ((category & ZALRELIN.Device.MediaCategoryType.TVShow) == ZALRELIN.Device.MediaCategoryType.TVShow)
			{
				list.Add(RHF.ItemMediaType.TvShow);
				list.Add(RHF.ItemMediaType.TvShowAlt);
			}
			if ((category & ZALRELIN.Device.MediaCategoryType.VideoPodcast) == ZALRELIN.Device.MediaCategoryType.VideoPodcast)
			{
				list.Add(RHF.ItemMediaType.VideoPodcast);
			}
			if ((category & ZALRELIN.Device.MediaCategoryType.MusicVideo) == ZALRELIN.Device.MediaCategoryType.MusicVideo)
			{
				list.Add(RHF.ItemMediaType.MusicVideo);
			}
			if ((category & ZALRELIN.Device.MediaCategoryType.Podcast) == ZALRELIN.Device.MediaCategoryType.Podcast)
			{
				list.Add(RHF.ItemMediaType.Podcast);
				list.Add(RHF.ItemMediaType.PodcastAlt);
				list.Add(RHF.ItemMediaType.PodcastVideo);
			}
			if ((category & ZALRELIN.Device.MediaCategoryType.Audiobook) == ZALRELIN.Device.MediaCategoryType.Audiobook)
			{
				list.Add(RHF.ItemMediaType.Audiobook);
				list.Add(RHF.ItemMediaType.VideoAudiobook);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Converts each media-type code to its integer value and joins them with the separator
		/// from XNF.I(25420), giving the text that is formatted into the media-type filters.
		/// </summary>
		private string JoinMediaTypes(RHF.ItemMediaType[] types)
		{
			List<int> list = new List<int>();
			foreach (RHF.ItemMediaType type in types)
			{
				list.Add((int)type);
			}
			return SUK.I<int>(XNF.I(25420), list);
		}

		/// <summary>
		/// The All case uses one fixed count query. Any other category formats the joined codes
		/// from GetMediaTypes into a second query. Both calls pass NQF.I(0) as the second argument
		/// to the database count.
		/// </summary>
		public int Z(ZALRELIN.Device.MediaCategoryType category)
		{
			if (category == ZALRELIN.Device.MediaCategoryType.All)
			{
				return this.database.Z(XNF.I(25423), NQF.I(0));
			}
			RHF.ItemMediaType[] array = this.GetMediaTypes(category);
			string types = this.JoinMediaTypes(array);
			return this.database.Z(string.Format(XNF.I(25492), types), NQF.I(0));
		}

		public ICollection<JEF.MediaRecord> AB(ZALRELIN.Device.MediaCategoryType category)
		{
			List<JEF.MediaRecord> list = new List<JEF.MediaRecord>();
			// Each row is converted inside its own try, so a row that throws is logged with its
			// title and media type and skipped while the rest are still returned.
			foreach (RHF.ItemRow row in this.QueryItems(category))
			{
				try
				{
					// For version 7 and later, only rows with base_location_id above 200 are kept;
					// below version 7, every row passes this test. For example, with version 8, a
					// row with base_location_id 0 is dropped.
					if (row.base_location_id > 200L || this.version.Major < 7)
					{
						// Rows with no location are left out of the result even when they pass the
						// location-id test.
						if (!string.IsNullOrEmpty(row.location))
						{
							JEF.MediaRecord mediaRecord = new JEF.MediaRecord();
							row.CopyTo(mediaRecord);
							list.Add(mediaRecord);
						}
					}
				}
				catch (Exception ex)
				{
					OUK.I(string.Format(XNF.I(25615), row.title, row.media_type), ex);
				}
			}
			return list;
		}

		/// <summary>
		/// The returned cache queries every item in its constructor, so this call costs a full item
		/// read.
		/// </summary>
		public FFF IB()
		{
			return new RHF.CachedLibrary(this);
		}

		/// <summary>
		/// Picks the select variant the same way QueryItems does: version 8 and up splits on OTF.I
		/// against 8.4, version 7 splits on minor 0 against 1 and later, and anything older takes a
		/// single fallback. Then a single-item filter bound to itemId is appended. Returns null
		/// when no row matches, and unlike AB it does not filter on location or location id.
		/// </summary>
		public JEF.MediaRecord HB(long itemId)
		{
			string str;
			if (this.version.Major >= 8)
			{
				if (OTF.I(this.version, new Version(8, 4)))
				{
					str = XNF.I(25670);
				}
				else
				{
					str = XNF.I(30316);
				}
			}
			else if (this.version.Major >= 7)
			{
				if (this.version.Minor < 1)
				{
					str = XNF.I(34976);
				}
				else
				{
					str = XNF.I(39958);
				}
			}
			else
			{
				str = XNF.I(44910);
			}
			// The appended filter text depends on the same OTF.I test against 8.4, independent of
			// the major-version branch above.
			if (OTF.I(this.version, new Version(8, 4)))
			{
				str = CPF.I(str, XNF.I(49432));
			}
			else
			{
				str = CPF.I(str, XNF.I(49537));
			}
			RHF.ItemRow row = this.database.I<RHF.ItemRow>(str, new SQLiteParameter[]
			{
				new SQLiteParameter(XNF.I(49590), itemId)
			});
			if (row != null)
			{
				JEF.MediaRecord mediaRecord = new JEF.MediaRecord();
				row.CopyTo(mediaRecord);
				return mediaRecord;
			}
			return null;
		}

		/// <summary>
		/// Builds the item select for this version. For All, a suffix is appended only when OTF.I
		/// holds against 8.4. Any other category appends a filter built from the joined media-type
		/// codes.
		/// </summary>
		private ICollection<RHF.ItemRow> QueryItems(ZALRELIN.Device.MediaCategoryType category)
		{
			string text;
			if (this.version.Major >= 8)
			{
				if (OTF.I(this.version, new Version(8, 4)))
				{
					text = XNF.I(25670);
				}
				else
				{
					text = XNF.I(30316);
				}
			}
			else if (this.version.Major == 7)
			{
				if (this.version.Minor < 1)
				{
					text = XNF.I(34976);
				}
				else
				{
					text = XNF.I(39958);
				}
			}
			else
			{
				text = XNF.I(44910);
			}
			if (category == ZALRELIN.Device.MediaCategoryType.All)
			{
				if (OTF.I(this.version, new Version(8, 4)))
				{
					text = CPF.I(text, XNF.I(49597));
				}
				return this.database.I<RHF.ItemRow>(text);
			}
			RHF.ItemMediaType[] array = this.GetMediaTypes(category);
			string types = this.JoinMediaTypes(array);
			return this.database.I<RHF.ItemRow>(CPF.I(text, string.Format(XNF.I(49646), types)));
		}

		/// <summary>
		/// A row whose CopyTo throws is logged with its name and left out.
		/// </summary>
		public ICollection<NKF.MKF> BB()
		{
			List<NKF.MKF> list = new List<NKF.MKF>();
			foreach (RHF.AlbumRow row in this.database.I<RHF.AlbumRow>(XNF.I(49709)))
			{
				try
				{
					NKF.MKF album = new NKF.MKF();
					row.CopyTo(album);
					list.Add(album);
				}
				catch (Exception ex)
				{
					OUK.I(CPF.I(row.name, XNF.I(49885)), ex);
				}
			}
			return list;
		}

		/// <summary>
		/// There is no per-row try here, so an exception from one artist row ends the whole call.
		/// </summary>
		public ICollection<NKF.MKF> CB()
		{
			List<NKF.MKF> list = new List<NKF.MKF>();
			foreach (RHF.ArtistRow row in this.database.I<RHF.ArtistRow>(XNF.I(49924)))
			{
				NKF.MKF artist = new NKF.MKF();
				row.CopyTo(artist);
				list.Add(artist);
			}
			return list;
		}

		/// <summary>
		/// Same per-row guard as the album list: a failing playlist is logged by name and skipped.
		/// </summary>
		public ICollection<BMF.AMF> DB()
		{
			List<BMF.AMF> list = new List<BMF.AMF>();
			foreach (RHF.ContainerRow row in this.database.I<RHF.ContainerRow>(XNF.I(50106)))
			{
				try
				{
					BMF.AMF playlist = new BMF.AMF();
					row.CopyTo(playlist);
					list.Add(playlist);
				}
				catch (Exception ex)
				{
					OUK.I(CPF.I(row.name, XNF.I(51116)), ex);
				}
			}
			return list;
		}

		/// <summary>
		/// Returns null when no container has that id.
		/// </summary>
		public BMF.AMF EB(long containerId)
		{
			RHF.ContainerRow row = this.database.I<RHF.ContainerRow>(XNF.I(51161), new SQLiteParameter[]
			{
				new SQLiteParameter(XNF.I(49590), containerId)
			});
			if (row != null)
			{
				BMF.AMF playlist = new BMF.AMF();
				row.CopyTo(playlist);
				return playlist;
			}
			return null;
		}

		/// <summary>
		/// From device version 10, the member ids come back as a list of values. Older versions
		/// store them as one blob, which is split here into 8-byte integers.
		/// </summary>
		public ICollection<long> FB(long containerId)
		{
			List<long> list = new List<long>();
			if (this.device.I.I.Major >= 10)
			{
				list = this.database.Z<long>(XNF.I(52175), new SQLiteParameter[]
				{
					new SQLiteParameter(XNF.I(49590), containerId)
				});
			}
			else
			{
				byte[] array = (byte[])this.database.I(XNF.I(52298), new SQLiteParameter[]
				{
					new SQLiteParameter(XNF.I(49590), containerId)
				});
				if (array != null)
				{
					// Integer division drops a trailing partial chunk. For example, a 20-byte blob
					// yields 2 ids and its last 4 bytes are ignored. A null blob leaves the list
					// empty.
					for (int i = 0; i < array.Length / 8; i++)
					{
						// BitConverter reads the bytes in the running machine's byte order.
						long item = BitConverter.ToInt64(array, i * 8);
						list.Add(item);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Runs a version-dependent single-value query. When a value comes back and JQF.I(obj) is
		/// null, the result is that value plus 4; for example, 120 gives 124. In every other case
		/// the result is 1.
		/// </summary>
		public long GB()
		{
			string str;
			if (this.version.Major >= 8)
			{
				str = XNF.I(52524);
			}
			else
			{
				str = XNF.I(52694);
			}
			object obj = this.database.I(str);
			if (obj != null)
			{
				if (JQF.I(obj) == null)
				{
					return Convert.ToInt64(obj) + 4L;
				}
			}
			return 1L;
		}

		/// <summary>
		/// Holds four long values. The factory sets lo and AB to -1 and sets BB and Z from
		/// CKF.abn().
		/// </summary>
		internal class LHF
		{
			public static RHF.LHF I()
			{
				return new RHF.LHF
				{
					BB = CKF.abn(),
					lo = -1L,
					Z = CKF.abn(),
					AB = -1L
				};
			}

			public long lo;

			public long Z;

			public long AB;

			public long BB;
		}

		/// <summary>
		/// Its field names line up with the column names and aliases in the item selects, such as
		/// sync_id, artwork_id and album_user_rating.
		/// </summary>
		private class ItemRow
		{
			/// <summary>
			/// Copies ids, counts and text properties first, then converts the date columns, then
			/// sets is_video before ApplyMediaType, because the MusicOrVideo kind reads
			/// record.is_video. The file-name, path, extension and MIME steps run last inside a
			/// try, so a failure there is logged and the record keeps everything set before it.
			/// </summary>
			public void CopyTo(JEF.MediaRecord record)
			{
				record.Id = this.item_pid;
				record.SyncId = this.sync_id;
				record.AlbumId = this.album_pid;
				record.ArtistId = this.item_artist_pid;
				record.GenreId = this.genre_id;
				record.ArtworkId = this.artwork_id;
				// Source is UGF.Z when there is a purchase history id or no sync id. Only a row
				// with a sync id and no purchase history id gets UGF.I.
				if (this.purchase_history_id != 0L || this.sync_id == 0L)
				{
					record.Source = UGF.Z;
				}
				else
				{
					record.Source = UGF.I;
				}
				record.Rating = this.user_rating;
				record.AlbumRating = this.album_user_rating;
				record.Season = this.season_number;
				record.BPM = this.bpm;
				record.Year = this.year;
				// Integer division truncates to whole seconds; for example, 215999 ms becomes 215.
				record.Duration = this.total_time_ms / 1000L;
				record.FileSize = this.file_size;
				record.PlayCountRecent = this.play_count_recent;
				record.PlayCountUser = this.play_count_user;
				record.SampleRate = this.sample_rate;
				record.Bitrate = this.bit_rate;
				record.TrackCount = this.track_count;
				record.TrackNumber = this.track_number;
				record.Compilation = this.is_compilation;
				record.DiscCount = this.disc_count;
				record.DiscNumber = this.disc_number;
				record.SkipCountUser = this.skip_count_user;
				record.SkipCountRecent = this.skip_count_recent;
				record.Volume = this.relative_volume;
				record.MediaKind = (int)this.media_kind;
				record.Title = this.title;
				record.properties[YGF.AB] = this.item_artist;
				record.properties[YGF.Z] = this.album;
				record.properties[YGF.NB] = this.album_artist;
				record.properties[YGF.EB] = this.category;
				record.properties[YGF.DB] = this.comment;
				record.properties[YGF.FB] = this.composer;
				record.properties[YGF.HB] = this.description;
				record.properties[YGF.BB] = this.genre;
				record.properties[YGF.GB] = this.grouping;
				record.properties[YGF.CB] = this.location_kind;
				record.properties[YGF.CC] = this.feed_url;
				record.properties[YGF.LB] = this.series_name;
				record.properties[YGF.MB] = this.episode_id;
				record.AddedTime = USK.I((double)this.date_created);
				record.ModifiedTime = USK.I((double)this.date_modified);
				record.ReleasedDate = USK.I((double)this.date_released);
				record.PurchasedDate = USK.I((double)this.date_purchased);
				record.PlayedDate = USK.I((double)this.date_played);
				record.SkippedDate = USK.I((double)this.date_skipped);
				record.artwork_path = this.artwork_path;
				record.artwork_offset = this.artwork_offset;
				record.artwork_length = this.artwork_length;
				record.artwork_format_id = this.artwork_format_id;
				// Any positive file size counts as synced; a size of 0 means not synced.
				record.IsSynced = (this.file_size > 0L);
				// The column is numeric, so any nonzero value means video. ApplyMediaType can
				// still turn it on for video types, but never turns it off.
				record.is_video = (this.is_video != 0L);
				this.ApplyMediaType(record);
				try
				{
					record.FileName = Path.GetFileName(this.location);
					record.Path = YTK.AB(this.path, this.location);
					// Path.GetExtension returns null for a null location, so TrimStart then
					// throws. The catch below handles this, leaving Extension and MimeType unset.
					record.Extension = Path.GetExtension(this.location).TrimStart(new char[]
					{
						'.'
					});
					record.MimeType = RUK.Z(record.Extension);
					// The location kind derived from the extension is used only when the database
					// gave no location kind for the row.
					if (string.IsNullOrEmpty(this.location_kind))
					{
						record.properties[YGF.CB] = this.GetLocationKind(record.Extension);
					}
				}
				catch (Exception ex)
				{
					OUK.Z(XNF.I(52854), ex);
				}
			}

			/// <summary>
			/// The first switch matches exact media_type values, so a value outside the listed
			/// codes falls to ApplyMediaKind, including None or a combination such as Music|Podcast
			/// = 40. The second switch covers the same 13 codes and sets MediaType: File for Movie,
			/// Audiobook, Music and Podcast, and Album for the rest, which also forces is_video.
			/// </summary>
			private void ApplyMediaType(JEF.MediaRecord record)
			{
				ZALRELIN.Device.MediaCategoryType category;
				switch (this.media_type)
				{
				case RHF.ItemMediaType.Music:
					category = ZALRELIN.Device.MediaCategoryType.Audio;
					break;
				case RHF.ItemMediaType.Movie:
					category = ZALRELIN.Device.MediaCategoryType.Movie;
					break;
				case RHF.ItemMediaType.Audiobook:
				case RHF.ItemMediaType.VideoAudiobook:
					category = ZALRELIN.Device.MediaCategoryType.Audiobook;
					break;
				case RHF.ItemMediaType.Podcast:
				case RHF.ItemMediaType.PodcastAlt:
				case RHF.ItemMediaType.PodcastVideo:
					category = ZALRELIN.Device.MediaCategoryType.Podcast;
					break;
				case RHF.ItemMediaType.VideoPodcast:
					category = ZALRELIN.Device.MediaCategoryType.VideoPodcast;
					break;
				case RHF.ItemMediaType.TvShow:
				case RHF.ItemMediaType.TvShowAlt:
					category = ZALRELIN.Device.MediaCategoryType.TVShow;
					break;
				case RHF.ItemMediaType.HomeVideo:
				case RHF.ItemMediaType.HomeVideoAlt:
					category = ZALRELIN.Device.MediaCategoryType.Video;
					record.is_video = true;
					break;
				case RHF.ItemMediaType.MusicVideo:
					category = ZALRELIN.Device.MediaCategoryType.MusicVideo;
					record.is_video = true;
					break;
				default:
					this.ApplyMediaKind(record);
					return;
				}
				record.Category = category;
				ZALRELIN.Device.MediaType mediaType;
				switch (this.media_type)
				{
				case RHF.ItemMediaType.Movie:
				case RHF.ItemMediaType.Audiobook:
				case RHF.ItemMediaType.Music:
				case RHF.ItemMediaType.Podcast:
					mediaType = ZALRELIN.Device.MediaType.File;
					break;
				case RHF.ItemMediaType.VideoAudiobook:
				case RHF.ItemMediaType.VideoPodcast:
				case RHF.ItemMediaType.TvShow:
				case RHF.ItemMediaType.TvShowAlt:
				case RHF.ItemMediaType.HomeVideo:
				case RHF.ItemMediaType.HomeVideoAlt:
				case RHF.ItemMediaType.PodcastAlt:
				case RHF.ItemMediaType.PodcastVideo:
				case RHF.ItemMediaType.MusicVideo:
					mediaType = ZALRELIN.Device.MediaType.Album;
					record.is_video = true;
					break;
				default:
					return;
				}
				record.MediaType = mediaType;
			}

			/// <summary>
			/// Used only when media_type matched no known code. Kinds not listed here, such as
			/// OtherA to OtherD, return without setting Category or MediaType. This method never
			/// changes is_video itself; it only reads it for MusicOrVideo.
			/// </summary>
			private void ApplyMediaKind(JEF.MediaRecord record)
			{
				ZALRELIN.Device.MediaCategoryType category;
				switch (this.media_kind)
				{
				case RHF.ItemMediaKind.Default:
				case RHF.ItemMediaKind.Music:
					category = ZALRELIN.Device.MediaCategoryType.Audio;
					break;
				case RHF.ItemMediaKind.Video:
					category = ZALRELIN.Device.MediaCategoryType.Video;
					break;
				// This kind depends on the is_video flag copied from the row: nonzero gives Video,
				// otherwise Audio. The MediaType switch below makes the same choice between Album
				// and File.
				case RHF.ItemMediaKind.MusicOrVideo:
					if (record.is_video)
					{
						category = ZALRELIN.Device.MediaCategoryType.Video;
					}
					else
					{
						category = ZALRELIN.Device.MediaCategoryType.Audio;
					}
					break;
				case RHF.ItemMediaKind.AudiobookB:
				case RHF.ItemMediaKind.AudiobookC:
				case RHF.ItemMediaKind.AudiobookA:
					category = ZALRELIN.Device.MediaCategoryType.Audiobook;
					break;
				case RHF.ItemMediaKind.PodcastA:
				case RHF.ItemMediaKind.PodcastB:
				case RHF.ItemMediaKind.PodcastC:
				case RHF.ItemMediaKind.PodcastD:
				case RHF.ItemMediaKind.PodcastE:
					category = ZALRELIN.Device.MediaCategoryType.Podcast;
					break;
				case RHF.ItemMediaKind.MovieA:
				case RHF.ItemMediaKind.MovieB:
					category = ZALRELIN.Device.MediaCategoryType.Movie;
					break;
				case RHF.ItemMediaKind.TvShowA:
				case RHF.ItemMediaKind.TvShowB:
				case RHF.ItemMediaKind.TvShowC:
					category = ZALRELIN.Device.MediaCategoryType.TVShow;
					break;
				// These kinds are tested with explicit comparisons instead of case labels, but map
				// the same way: VideoPodcast for 64 and 66, MusicVideo for 1024 and 1026, and
				// Audiobook for 8196, 8198 and 8204. Anything else returns early.
				default:
					if (media_kind != RHF.ItemMediaKind.VideoPodcastA && media_kind != RHF.ItemMediaKind.VideoPodcastB)
					{
						if (media_kind != RHF.ItemMediaKind.MusicVideoA && media_kind != RHF.ItemMediaKind.MusicVideoB)
						{
							if (media_kind != RHF.ItemMediaKind.AudiobookD && media_kind != RHF.ItemMediaKind.AudiobookE && media_kind != RHF.ItemMediaKind.AudiobookF)
							{
								return;
							}
							category = ZALRELIN.Device.MediaCategoryType.Audiobook;
						}
						else
						{
							category = ZALRELIN.Device.MediaCategoryType.MusicVideo;
						}
					}
					else
					{
						category = ZALRELIN.Device.MediaCategoryType.VideoPodcast;
					}
					break;
				}
				record.Category = category;
				ZALRELIN.Device.MediaType mediaType;
				switch (this.media_kind)
				{
				case RHF.ItemMediaKind.MusicOrVideo:
					if (record.is_video)
					{
						mediaType = ZALRELIN.Device.MediaType.Album;
					}
					else
					{
						mediaType = ZALRELIN.Device.MediaType.File;
					}
					break;
				// Default, Music, AudiobookB, both movie kinds and the first two podcast kinds
				// count as File.
				case RHF.ItemMediaKind.Default:
				case RHF.ItemMediaKind.Music:
				case RHF.ItemMediaKind.AudiobookB:
				case RHF.ItemMediaKind.MovieA:
				case RHF.ItemMediaKind.MovieB:
				case RHF.ItemMediaKind.PodcastA:
				case RHF.ItemMediaKind.PodcastB:
					mediaType = ZALRELIN.Device.MediaType.File;
					break;
				// Every other recognized kind counts as Album. For example, PodcastE (2105345)
				// ends up with category Podcast and media type Album.
				case RHF.ItemMediaKind.Video:
				case RHF.ItemMediaKind.AudiobookC:
				case RHF.ItemMediaKind.AudiobookA:
				case RHF.ItemMediaKind.PodcastC:
				case RHF.ItemMediaKind.PodcastE:
				case RHF.ItemMediaKind.PodcastD:
				case RHF.ItemMediaKind.TvShowA:
				case RHF.ItemMediaKind.TvShowB:
				case RHF.ItemMediaKind.TvShowC:
				case RHF.ItemMediaKind.VideoPodcastA:
				case RHF.ItemMediaKind.VideoPodcastB:
				case RHF.ItemMediaKind.MusicVideoA:
				case RHF.ItemMediaKind.MusicVideoB:
				case RHF.ItemMediaKind.AudiobookD:
				case RHF.ItemMediaKind.AudiobookE:
				case RHF.ItemMediaKind.AudiobookF:
					mediaType = ZALRELIN.Device.MediaType.Album;
					break;
				default:
					return;
				}
				record.MediaType = mediaType;
			}

			/// <summary>
			/// Builds the shared extension table on the first call, mapping 12 extensions to 7
			/// groups, and reuses it afterwards. The lookup key is lowercased, so the table's keys
			/// match regardless of the extension's case. An unknown extension returns the same text
			/// as group 1.
			/// </summary>
			private string GetLocationKind(string extension)
			{
				string key = extension.ToLower();
				if (ItemRow.extensionKinds == null)
				{
					Dictionary<string, int> dictionary = new Dictionary<string, int>(12);
					dictionary.Add(XNF.I(21759), 0);
					dictionary.Add(XNF.I(21773), 0);
					dictionary.Add(XNF.I(21787), 0);
					dictionary.Add(XNF.I(21766), 0);
					dictionary.Add(XNF.I(20179), 1);
					dictionary.Add(XNF.I(21801), 1);
					dictionary.Add(XNF.I(21794), 2);
					dictionary.Add(XNF.I(21829), 2);
					dictionary.Add(XNF.I(21808), 3);
					dictionary.Add(XNF.I(21822), 4);
					dictionary.Add(XNF.I(21780), 5);
					dictionary.Add(XNF.I(21815), 6);
					ItemRow.extensionKinds = dictionary;
				}
				int num;
				if (ItemRow.extensionKinds.TryGetValue(key, out num))
				{
					switch (num)
					{
					case 0:
						return XNF.I(21192);
					case 1:
						return XNF.I(21217);
					case 2:
						return XNF.I(21238);
					case 3:
						return XNF.I(52899);
					case 4:
						return XNF.I(21295);
					case 5:
						return XNF.I(52918);
					case 6:
						return XNF.I(52949);
					}
				}
				return XNF.I(21217);
			}

			/// <summary>
			/// Zero or a missing sync id makes CopyTo set Source to UGF.Z, and makes CachedLibrary
			/// key the record by item_pid instead.
			/// </summary>
			public long item_pid;

			public long sync_id;

			public long account_id;

			public long purchase_history_id;

			public RHF.ItemMediaType media_type;

			public long album_pid;

			public long item_artist_pid;

			public long genre_id;

			public int user_rating;

			public int album_user_rating;

			public int season_number;

			public int bpm;

			public int year;

			public long total_time_ms;

			public long file_size;

			public int play_count_user;

			public int play_count_recent;

			public int sample_rate;

			public int bit_rate;

			public int track_number;

			public int track_count;

			public bool is_compilation;

			public int disc_number;

			public int disc_count;

			public int skip_count_user;

			public int skip_count_recent;

			public int relative_volume;

			public string title;

			public long base_location_id;

			public string location;

			public string path;

			public string item_artist;

			public string album;

			public string album_artist;

			public string category;

			public string comment;

			public string composer;

			public string description;

			public string genre;

			public string grouping;

			public string location_kind;

			public string feed_url;

			public string series_name;

			public string episode_id;

			/// <summary>
			/// Held as text even though some selects fill it from numeric artwork ids or tokens.
			/// </summary>
			public string artwork_id;

			public RHF.ItemMediaKind media_kind;

			/// <summary>
			/// The date fields are raw database numbers; CopyTo converts each through USK.I after
			/// casting to double.
			/// </summary>
			public long date_created;

			public long date_modified;

			public long date_released;

			public long date_purchased;

			public long date_played;

			public long date_skipped;

			public int artwork_format_id;

			public string artwork_path;

			public long artwork_offset;

			public long artwork_length;

			/// <summary>
			/// Declared as a number, not bool, because it holds the raw column value. CopyTo treats
			/// any nonzero value as true.
			/// </summary>
			public long is_video;

			/// <summary>
			/// Shared by all ItemRow instances and filled lazily by GetLocationKind.
			/// </summary>
			private static Dictionary<string, int> extensionKinds;
		}

		private class ContainerRow
		{
			/// <summary>
			/// Copies the container columns onto the playlist. uk is POINT for a dynamic smart
			/// playlist and LINE otherwise. AB is set only for hidden containers with distinguished
			/// kind None, while BB carries the raw hidden flag.
			/// </summary>
			public void CopyTo(BMF.AMF playlist)
			{
				playlist.I = this.container_pid;
				playlist.uh = this.parent_pid;
				playlist.ul = USK.I((double)this.date_created);
				playlist.um = USK.I((double)this.date_modified);
				playlist.uq = this.description;
				playlist.uf = this.name;
				playlist.Z = this.smart_is_folder;
				playlist.ug = this.smart_is_dynamic;
				ONH kind;
				if (playlist.ug)
				{
					kind = ONH.POINT;
				}
				else
				{
					kind = ONH.LINE;
				}
				playlist.uk = kind;
				playlist.AB = (this.distinguished_kind == GFF.None && this.is_hidden);
				playlist.BB = this.is_hidden;
				playlist.CB = this.has_been_shuffled;
				playlist.DB = this.is_reversed;
				playlist.uo = this.shuffle_items;
				playlist.un = this.play_order;
				playlist.ui = this.smart_criteria;
				playlist.ur = this.album_field_order;
				playlist.up = this.distinguished_kind;
				playlist.us = this.store_cloud_id;
			}

			public long container_pid;

			public long parent_pid;

			public long date_created;

			public long date_modified;

			public string description;

			public string name;

			public bool smart_is_folder;

			public bool smart_is_dynamic;

			public bool smart_is_genius;

			public bool is_hidden;

			public bool has_been_shuffled;

			public bool is_reversed;

			public bool shuffle_items;

			public int play_order;

			public byte[] smart_criteria;

			public int album_field_order;

			public GFF distinguished_kind;

			public long store_cloud_id;
		}

		private class AlbumRow
		{
			public void CopyTo(NKF.MKF album)
			{
				album.I = this.id;
				album.pr = this.name;
				album.Z = this.feedurl;
			}

			public long id;

			public string name;

			public string feedurl;
		}

		/// <summary>
		/// Shares the id and name mapping with AlbumRow but has no feed URL.
		/// </summary>
		private class ArtistRow
		{
			public void CopyTo(NKF.MKF artist)
			{
				artist.I = this.id;
				artist.pr = this.name;
			}

			public long id;

			public string name;
		}

		/// <summary>
		/// Built from a full item read in its constructor, so later lookups do not query the
		/// database. Playlist calls are not cached and go to the source each time.
		/// </summary>
		private class CachedLibrary : FFF
		{
			public CachedLibrary(EFF source)
			{
				this.library = source;
				foreach (JEF.MediaRecord mediaRecord in source.AB(ZALRELIN.Device.MediaCategoryType.All))
				{
					// The key is the sync id when nonzero, otherwise the item id. Records with
					// both at zero are not stored, and a later record with the same key replaces
					// the earlier one.
					long key = mediaRecord.SyncId;
					if (key == 0L)
					{
						key = mediaRecord.Id;
					}
					if (key != 0L)
					{
						this.records[key] = mediaRecord;
					}
				}
			}

			/// <summary>
			/// Returns null for an unknown id. Callers can pass either a sync id or an item id,
			/// matching how the key was chosen.
			/// </summary>
			public JEF.MediaRecord I(long id)
			{
				JEF.MediaRecord result;
				this.records.TryGetValue(id, out result);
				return result;
			}

			public ICollection<JEF.MediaRecord> Z(ZALRELIN.Device.MediaCategoryType category)
			{
				if (category == ZALRELIN.Device.MediaCategoryType.All)
				{
					// Returns the dictionary's live value collection, not a copy.
					return this.records.Values;
				}
				List<JEF.MediaRecord> list = new List<JEF.MediaRecord>();
				foreach (JEF.MediaRecord mediaRecord in this.records.Values)
				{
					ZALRELIN.Device.MediaCategoryType recordCategory = mediaRecord.Category;
					// A record passes when all of its category bits fall inside the requested
					// category. For example, a Podcast record passes a Podcast|Audio request. A
					// record whose Category has no bits set passes every filter.
					if ((recordCategory & category) == recordCategory)
					{
						list.Add(mediaRecord);
					}
				}
				return list;
			}

			public ICollection<BMF.AMF> AB()
			{
				return this.library.DB();
			}

			public ICollection<long> BB(long containerId)
			{
				return this.library.FB(containerId);
			}

			private EFF library;

			private Dictionary<long, JEF.MediaRecord> records = new Dictionary<long, JEF.MediaRecord>();
		}

		/// <summary>
		/// Some values overlap as bits: TvShowAlt 1032 = 1024 + 8, HomeVideoAlt 2056 = 2048 + 8,
		/// and PodcastVideo 6144 = 4096 + 2048. The switches in ItemRow match whole values, not
		/// single bits.
		/// </summary>
		[Flags]
		private enum ItemMediaType
		{
			None = 0,
			Movie = 2,
			Audiobook = 4,
			Music = 8,
			Podcast = 32,
			VideoAudiobook = 256,
			VideoPodcast = 512,
			TvShow = 1024,
			TvShowAlt = 1032,
			HomeVideo = 2048,
			HomeVideoAlt = 2056,
			PodcastAlt = 4096,
			PodcastVideo = 6144,
			MusicVideo = 8192
		}

		/// <summary>
		/// Not a flags enum; ApplyMediaKind matches whole values. Several podcast kinds share a
		/// high bit: PodcastB 2105344 = 2097152 + 8192, and PodcastE 2105345 is one more than that.
		/// </summary>
		private enum ItemMediaKind
		{
			Default = 0,
			Music = 1,
			Video = 2,
			MusicOrVideo = 3,
			AudiobookA = 12,
			AudiobookB = 4,
			AudiobookC = 6,
			MovieA = 8,
			MovieB = 10,
			PodcastA = 2097152,
			PodcastB = 2105344,
			PodcastC = 2097154,
			PodcastD = 2105346,
			PodcastE = 2105345,
			TvShowA = 33,
			TvShowB = 34,
			TvShowC = 35,
			VideoPodcastA = 64,
			VideoPodcastB = 66,
			OtherA = 1048576,
			MusicVideoA = 1024,
			MusicVideoB = 1026,
			AudiobookD = 8196,
			AudiobookE = 8198,
			AudiobookF = 8204,
			OtherB = 4194304,
			OtherC = 8388608,
			OtherD = 16384
		}
	}
}

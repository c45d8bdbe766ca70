/*
 * Reads an iOS device's media library SQLite database through SqliteHelper and turns its rows into
 * the program's media, playlist, album and artist records. MediaDB5 picks one of several SELECT
 * texts by the device's iOS version, which it reads once in the constructor, and appends WHERE or
 * GROUP BY clauses before running them. Each result row is loaded into a private row class (item,
 * container, album or item_artist), whose Fill method copies and converts its fields into the
 * shared record type. GetMedias also merges in ringtones and recordings from other sources.
 * MediaDBDict loads all of that once and answers lookups by sync id or item pid from memory, and
 * Dispose closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Reflection;
using System.IO;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Medias
{
    /// <summary>
    /// Implements IMediaDB over one database file. Callers must call Dispose to close the
    /// connection, because the finalizer path does not close it.
    /// </summary>
    class MediaDB5 : IMediaDB, IDisposable
    {
        /// <summary>
        /// Kept for the Ringtones and RecordingDB readers that GetMedias creates, and for the
        /// version check in GetPlaylistMediaIds.
        /// </summary>
        private AMDevice device;
        /// <summary>
        /// Cached once at construction. Every query choice except the one in GetPlaylistMediaIds
        /// branches on this value.
        /// </summary>
        private Version osVersion;
        private string dBPath;
        /// <summary>
        /// The one connection shared by every query in this class. Dispose(true) closes it.
        /// </summary>
        private SqliteHelper connection;

        const string QueryMediaCountSql = "select count(*) as count from item";
        /// <summary>
        /// The {0} placeholder takes the comma-separated list built by MediaTypesToSetStr, for
        /// example "8" for music only.
        /// </summary>
        const string QueryMediaCountWhere = "select count(*) as count from item where media_type in ({0})";
        /// <summary>
        /// Appended after one of the media SELECT texts and before any GROUP BY, because SQL
        /// requires WHERE to come first.
        /// </summary>
        const string whereMediaTypeSql = " where item.media_type in ({0})";
        const string whereMediaPidSql = " where item.item_pid = @id";
        /// <summary>
        /// Matches a row by item_pid or by store sync id, so on iOS 8.4 and later GetMedia accepts
        /// either kind of id.
        /// </summary>
        const string whereMediaPidOrSyncIdSql = " where item.item_pid = @id or item_store.sync_id=@id";
        const string WhereMediaBySyncIdSql = " where item_store.sync_id = @id ";
        const string selectPlaylistSql = "select container.container_pid, container.parent_pid, container.date_created, container.description, container.name, container.smart_is_folder, container.smart_is_dynamic, container.smart_is_genius, container.is_hidden, container.date_modified, container.has_been_shuffled, container.is_reversed , container.play_order, container.shuffle_items, container.smart_criteria, container.album_field_order, container.distinguished_kind, container.store_cloud_id from container ";
        const string selectPlayListOrderSql = "select container.container_pid, container.parent_pid, container.date_created, container.description, container.name, container.smart_is_folder, container.smart_is_dynamic, container.smart_is_genius, container.is_hidden, container.date_modified, container.has_been_shuffled, container.is_reversed , container.play_order, container.shuffle_items, container.smart_criteria, container.album_field_order, container.distinguished_kind, container.store_cloud_id from container  order by container.name_order ASC";
        const string selectPlayListByIdSql = "select container.container_pid, container.parent_pid, container.date_created, container.description, container.name, container.smart_is_folder, container.smart_is_dynamic, container.smart_is_genius, container.is_hidden, container.date_modified, container.has_been_shuffled, container.is_reversed , container.play_order, container.shuffle_items, container.smart_criteria, container.album_field_order, container.distinguished_kind, container.store_cloud_id from container  where container.container_pid = @id";
        const string selectPlayListItemsByIdSql_iOS10 = "select item_pid from container_item where container_pid = @id";
        /// <summary>
        /// Returns one blob column per playlist, which GetPlaylistMediaIds unpacks into 8-byte ids
        /// on devices before iOS 10.
        /// </summary>
        const string selectPlayListItemsByIdSql = "select container_items.item_pid_data as itemsdata from container_items where container_items.container_pid = @id";
        const string itemExsit = "select count(*) from item_extra where item_pid = @pid";
        const string selectAlbumFieldsSql = "select album.album_pid as id, album.album as name, album.feed_url as feedurl from album";
        const string selectArtistFieldsSql = "select item_artist.item_artist_pid as id, item_artist.item_artist as name from item_artist";
        const string selectArtwork5Sql = "select cache_id as id,format_id as format_id,offset as offset,length as length,extra_length as extra_length, sub_rect_width as width,sub_rect_height as height,sub_rect_origin_x as x, sub_rect_origin_y as y from artwork_info ";
        const string selectArtwork5ById = "select cache_id as id,format_id as format_id,offset as offset,length as length,extra_length as extra_length, sub_rect_width as width,sub_rect_height as height,sub_rect_origin_x as x, sub_rect_origin_y as y from artwork_info  where cache_id = @id and format_id = @formatid";
        /// <summary>
        /// Only tokens whose text form is shorter than ten characters take part. The absolute value
        /// keeps negative ids from hiding a larger magnitude.
        /// </summary>
        const string selectMaxArtworkIdSql = "select max(abs(cache_id)) as [id] from artwork_info where length(cache_id) < 10";
        const string selectMaxArtworkIdIOS8Sql = "select max(abs(artwork_token)) as [id] from artwork where length(artwork_token) < 10";
        const string selectArtworkIOS8Sql = "select artwork.artwork_token as id, artwork.relative_path as path from artwork left join item_artwork on artwork.artwork_token = item_artwork.best_artwork_token where item_artwork.item_pid = @id";

        /// <summary>
        /// Used for iOS 7.1. It spreads store, video and playback fields across item_store,
        /// item_video and item_playback. It joins artwork_info only on the single fixed format_id,
        /// so at most one artwork row of that format attaches to each item.
        /// </summary>
        const string selectMediasIOS71Sql = " select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id,item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item_extra.artwork_cache_id as artwork_id,  item_extra.date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , item_extra.is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate , item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, location_kind.kind as location_kind, album_artist.album_artist ,artwork_info.format_id as artwork_format_id, artwork_info.offset as artwork_offset, artwork_info.length as artwork_length from item left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on  item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on item.genre_id =genre.genre_id left join item_stats on item.item_pid = item_stats.item_pid left join category on item_extra.category_id = category.category_id left join composer on item.composer_pid = composer.composer_pid left join location_kind on item_extra.location_kind_id = location_kind.location_kind_id left join artwork_info on item_extra.artwork_cache_id=artwork_info.cache_id and artwork_info.format_id=268500717 ";
        /// <summary>
        /// Used for iOS 7.0. It matches the 7.1 text except that it also selects item.is_video, the
        /// only query here that fills that field.
        /// </summary>
        const string selectMediasIOS7Sql = " select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id, item.is_video,item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item_extra.artwork_cache_id as artwork_id,  item_extra.date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , item_extra.is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate , item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, location_kind.kind as location_kind, album_artist.album_artist ,artwork_info.format_id as artwork_format_id, artwork_info.offset as artwork_offset, artwork_info.length as artwork_length from item left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on  item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on item.genre_id =genre.genre_id left join item_stats on item.item_pid = item_stats.item_pid left join category on item_extra.category_id = category.category_id left join composer on item.composer_pid = composer.composer_pid left join location_kind on item_extra.location_kind_id = location_kind.location_kind_id left join artwork_info on item_extra.artwork_cache_id=artwork_info.cache_id and artwork_info.format_id=268500717 ";
        /// <summary>
        /// Used for iOS 8.0 to 8.3. Artwork comes through item_artwork and artwork.relative_path
        /// instead of artwork_info, so this query fills artwork_path and leaves the artwork offset,
        /// length and format fields unselected. It returns constant zeros for is_podcast and
        /// is_itunes_u.
        /// </summary>
        const string selectMediasIOS8Sql = "select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id, 0 as is_podcast, 0 as is_itunes_u,item_artwork.best_artwork_token as artwork_id, item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item_extra.date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , item_extra.is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate, item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, album_artist.album_artist, artwork.relative_path as artwork_path from item left join item_artwork on item.item_pid = item_artwork.item_pid  left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on genre.genre_id = item.genre_id left join item_stats on item_stats.item_pid = item.item_pid left join category on category.category_id = item_extra.category_id left join composer on composer.composer_pid = item.composer_pid left join artwork on item_artwork.best_artwork_token=artwork.artwork_token ";
        /// <summary>
        /// Used for iOS 8.4 and later. Artwork is joined via artwork_token.entity_pid, the creation
        /// date comes from item.date_added, and is_compilation is a constant 0.
        /// </summary>
        const string selectMediasIOS84Sql = "select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id, 0 as is_podcast, 0 as is_itunes_u,artwork.artwork_token as artwork_id, item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item.date_added as date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , 0 as is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate, item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, album_artist.album_artist, artwork.relative_path as artwork_path from item left join artwork_token on item.item_pid = artwork_token.entity_pid left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on genre.genre_id = item.genre_id left join item_stats on item_stats.item_pid = item.item_pid left join category on category.category_id = item_extra.category_id left join composer on composer.composer_pid = item.composer_pid left join artwork on artwork_token.artwork_token=artwork.artwork_token ";
        /// <summary>
        /// QueryMedias appends this to the iOS 8.4 query so that any extra rows produced by the
        /// artwork_token join collapse to one row per item_pid.
        /// </summary>
        const string selectMediasiOS84_groupby = " group by item.item_pid ";
        /// <summary>
        /// Used before iOS 7. Store, video and playback fields come from item_extra. It aliases
        /// item_pid as sync_id and returns zero for purchase_history_id and account_id, which
        /// steers item.Fill to SyncSource.iTunes for any nonzero pid.
        /// </summary>
        const string selectMediasSql = "select item.item_pid, item.media_type, item.disc_number , item.track_number ,item.base_location_id, item.item_pid as sync_id, 0 as purchase_history_id, 0 as account_id, item.album_pid, item.item_artist_pid, item.genre_id, item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms,  item_extra.artwork_cache_id as artwork_id,  item_extra.date_created,item_extra.date_modified , item_extra.date_released, item_extra.date_purchased, item_extra.feed_url, item_extra.season_number, item_extra.is_podcast, item_extra.is_itunes_u, item_extra.file_size, item_extra.grouping, item_extra.sample_rate, item_extra.bit_rate , item_extra.episode_id, item_extra.disc_count, item_extra.track_count, item_extra.store_kind, item_extra.media_kind , item_extra.is_compilation , item_extra.year ,item_extra.relative_volume, item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, location_kind.kind as location_kind, album_artist.album_artist ,artwork_info.format_id as artwork_format_id, artwork_info.offset as artwork_offset, artwork_info.length as artwork_length from item left join item_extra on item.item_pid = item_extra.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on genre.genre_id = item.genre_id left join item_stats on item_stats.item_pid = item.item_pid left join category on category.category_id = item.category_id left join composer on composer.composer_pid = item.composer_pid left join location_kind on location_kind.location_kind_id = item.location_kind_id left join artwork_info on item_extra.artwork_cache_id=artwork_info.cache_id  and artwork_info.format_id=24510838";


        /// <summary>
        /// Reads the device's product version here, once. A device whose version changes later
        /// needs a new instance.
        /// </summary>
        public MediaDB5(AMDevice device, string dbPath)
        {
            this.device = device;
            this.osVersion = device.Info.ProductVersion;
            this.dBPath = dbPath;
            connection = new SqliteHelper(dbPath);
        }

        /// <summary>
        /// Runs only when Dispose was not called. It passes false, so no managed cleanup happens on
        /// this path.
        /// </summary>
        ~MediaDB5()
        {
            Dispose(false);
        }

        /// <summary>
        /// Closes the connection and suppresses the finalizer, since nothing remains for it to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The connection is closed only when disposing is true. The reference is not cleared
        /// afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        #region IMediaDB members

        /// <summary>
        /// Checks the local file system for the path given to the constructor. It does not open the
        /// database.
        /// </summary>
        public bool Exists
        {
            get
            {
                return System.IO.File.Exists(dBPath);
            }
        }

        /// <summary>
        /// Expands the category flags into the database media_type values. Several categories map
        /// to more than one value. For example, Movie|Podcast yields Movie, MovieEx, PodcastAudio
        /// and PodcastVideo. Flags with no branch here, such as Ringtone or Recording, add nothing,
        /// and a value made only of such flags returns an empty array.
        /// </summary>
        private media_type[] MediaCategoryTypeToDBMediaTypes(MediaCategoryType type)
        {
            List<media_type> dbtypes = new List<media_type>();

            if ((type & MediaCategoryType.Music) == MediaCategoryType.Music)
            {
                dbtypes.Add(media_type.Music);
            }
            if ((type & MediaCategoryType.Movie) == MediaCategoryType.Movie)
            {
                dbtypes.Add(media_type.Movie);
                dbtypes.Add(media_type.MovieEx);
            }
            if ((type & MediaCategoryType.AudioBook) == MediaCategoryType.AudioBook)
            {
                dbtypes.Add(media_type.AudioBook);
            }
            if ((type & MediaCategoryType.MusicVideo) == MediaCategoryType.MusicVideo)
            {
                dbtypes.Add(media_type.MusicVideo);
                dbtypes.Add(media_type.MusicVideoEx);
            }
            if ((type & MediaCategoryType.TVShow) == MediaCategoryType.TVShow)
            {
                dbtypes.Add(media_type.TVShow);
            }
            if ((type & MediaCategoryType.HomeVideo) == MediaCategoryType.HomeVideo)
            {
                dbtypes.Add(media_type.HomeVideos);
            }
            if ((type & MediaCategoryType.iTunesU) == MediaCategoryType.iTunesU)
            {
                dbtypes.Add(media_type.iTunesUAudio);
                dbtypes.Add(media_type.iTunesUDownVideo);
                dbtypes.Add(media_type.iTunesUVideo);
            }
            if ((type & MediaCategoryType.Podcast) == MediaCategoryType.Podcast)
            {
                dbtypes.Add(media_type.PodcastAudio);
                dbtypes.Add(media_type.PodcastVideo);
            }
            return dbtypes.ToArray();
        }

        /// <summary>
        /// Builds the body of a SQL IN list from the enum's integer values. For example, Movie,
        /// MovieEx, PodcastAudio and PodcastVideo give "2048,2056,4,256".
        /// </summary>
        private string MediaTypesToSetStr(media_type[] mediatypes)
        {
            List<int> types = new List<int>();
            foreach (media_type t in mediatypes)
            {
                types.Add((int)t);
            }
            return StringUtils.Join<int>(",", types);
        }

        /// <summary>
        /// Only a value exactly equal to VideoAudio counts every item row without a filter. Any
        /// other value, including VideoAudio combined with extra flags, is turned into a media_type
        /// IN list and counted with that filter.
        /// </summary>
        public int GetMediaCount(MediaCategoryType types)
        {
            if (types == MediaCategoryType.VideoAudio)
            {
                return connection.ExecuteIntScalar(MediaDB5.QueryMediaCountSql);
            }
            else
            {
                media_type[] mediatypes = MediaCategoryTypeToDBMediaTypes(types);
                string typesString = MediaTypesToSetStr(mediatypes);
                return connection.ExecuteIntScalar(string.Format(MediaDB5.QueryMediaCountWhere, typesString));
            }
        }

        /// <summary>
        /// Results are ordered as database items first, then ringtones, then recordings. Each part
        /// is added only if its flag is requested.
        /// </summary>
        public ICollection<PlayableMedia.MediaRecord> GetMedias(MediaCategoryType types)
        {
            List<PlayableMedia.MediaRecord> records = new List<PlayableMedia.MediaRecord>();
            // Any overlap with VideoAudio triggers the database query. QueryMedias then decides
            // whether to filter, depending on whether all of VideoAudio was asked for.
            if ((types & MediaCategoryType.VideoAudio) != 0)
            {
                ICollection<item> items = QueryMedias(types);
                foreach (item it in items)
                {
                    try
                    {
                        // On iOS 7 and later, a row is kept only when base_location_id is greater
                        // than 200. Before iOS 7 every row passes this check. In both cases a row
                        // with an empty location is dropped.
                        if (it.base_location_id > 200 || osVersion.Major < 7)
                        {
                            if (!string.IsNullOrEmpty(it.location))
                            {
                                PlayableMedia.MediaRecord record = new PlayableMedia.MediaRecord();
                                it.Fill(record);
                                records.Add(record);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A row whose Fill throws is logged and skipped, so one bad row does not
                        // abort the whole list.
                        Loger.WriteLine(string.Format("GetMedias {0}, {1} failed: ", it.title, it.media_type), ex);
                    }
                }
            }
            // Ringtones are read through a separate Ringtones reader built on the same device, not
            // through this database connection.
            if ((types & MediaCategoryType.Ringtone) == MediaCategoryType.Ringtone)
            {
                var ringtones = new Ringtones(this.device);
                ICollection<PlayableMedia.MediaRecord> ringRecords = ringtones.GetAllUserRingtones();
                if (ringRecords.Count > 0)
                {
                    records.AddRange(ringRecords);
                }
            }

            // Recordings are read from RecordingDB in the same way, and an empty result adds
            // nothing.
            if ((types & MediaCategoryType.Recording) == MediaCategoryType.Recording)
            {
                RecordingDB recordingdb = new RecordingDB(this.device);
                ICollection<PlayableMedia.MediaRecord> recordRecords = recordingdb.GetAllRecordings();
                if (recordRecords.Count > 0)
                {
                    records.AddRange(recordRecords);
                }
            }
            return records;
        }

        /// <summary>
        /// Each call builds a new MediaDBDict, which loads every media, ringtone and recording
        /// immediately.
        /// </summary>
        public IMediaDBDict GetMediaDict()
        {
            return new MediaDBDict(this);
        }

        /// <summary>
        /// The SELECT text is chosen by version. For example, 8.3 uses the iOS 8 text; 8.4 or later
        /// uses the iOS 8.4 text plus the pid-or-sync-id filter; 7.0 uses the iOS 7 text; 7.1 uses
        /// the iOS 7.1 text; anything before 7 uses selectMediasSql. Returns null when no row
        /// matches.
        /// </summary>
        public PlayableMedia.MediaRecord GetMedia(long mediaId)
        {
            string sql;
            if (osVersion.Major >= 8)
            {
                if (osVersion >= new Version(8, 4))
                {
                    sql = selectMediasIOS84Sql;
                }
                else
                {
                    sql = selectMediasIOS8Sql;
                }
            }
            else if (osVersion.Major >= 7)
            {
                if (osVersion.Minor < 1)
                {
                    sql = selectMediasIOS7Sql;
                }
                else
                {
                    sql = selectMediasIOS71Sql;
                }
            }
            else
            {
                sql = selectMediasSql;
            }

            // Only iOS 8.4 and later match on sync_id as well. On earlier versions the id is
            // compared with item_pid alone.
            if (osVersion >= new Version(8, 4))
            {
                sql += whereMediaPidOrSyncIdSql;
            }
            else
            {
                sql += whereMediaPidSql;
            }
            // Only one row is turned into a record here. The iOS 8.4 text has no GROUP BY on this
            // path, unlike in QueryMedias.
            item it = connection.ExecuteDataItem<item>(sql, new SQLiteParameter("@id", mediaId));
            if (it != null)
            {
                PlayableMedia.MediaRecord record = new PlayableMedia.MediaRecord();
                it.Fill(record);
                return record;
            }
            return null;
        }

        /// <summary>
        /// Builds the media SELECT for the cached iOS version and returns raw item rows. Filtering
        /// by location and conversion into records are left to GetMedias.
        /// </summary>
        private ICollection<item> QueryMedias(MediaCategoryType types)
        {
            // Computed once because it decides both the base SELECT and whether the GROUP BY
            // suffix is appended.
            bool ios8_4 = osVersion >= new Version(8, 4);
            StringBuilder sb = new StringBuilder();
            if (osVersion.Major >= 8)
            {
                if (ios8_4)
                {
                    sb.Append(selectMediasIOS84Sql);
                }
                else
                {
                    sb.Append(selectMediasIOS8Sql);
                }
            }
            else if (osVersion.Major == 7)
            {
                if (osVersion.Minor < 1)
                {
                    sb.Append(selectMediasIOS7Sql);
                }
                else
                {
                    sb.Append(selectMediasIOS71Sql);
                }
            }
            else
            {
                sb.Append(selectMediasSql);
            }

            // A request that covers all of VideoAudio reads every row. Any other request is limited
            // to the database media types mapped from the flags.
            if ((types & MediaCategoryType.VideoAudio) == MediaCategoryType.VideoAudio)
            {
                // GROUP BY is added only for iOS 8.4, the one query that joins artwork_token.
                if (ios8_4)
                {
                    sb.Append(selectMediasiOS84_groupby);
                }
                return connection.ExecuteDataList<item>(sb.ToString());
            }
            else
            {
                media_type[] mediatypes = MediaCategoryTypeToDBMediaTypes(types);
                string typesString = MediaTypesToSetStr(mediatypes);
                // The WHERE clause is inserted before the GROUP BY suffix, so both are valid for
                // the iOS 8.4 query.
                sb.AppendFormat(whereMediaTypeSql, typesString);
                if (ios8_4)
                {
                    sb.Append(selectMediasiOS84_groupby);
                }
                return connection.ExecuteDataList<item>(sb.ToString());
            }
        }

        /// <summary>
        /// A failing album is logged by name and skipped, and the remaining albums are still
        /// returned.
        /// </summary>
        public ICollection<MusicCategory.CategoryRecord> GetAlbums()
        {
            List<MusicCategory.CategoryRecord> records = new List<MusicCategory.CategoryRecord>();

            // The aliases id, name and feedurl in selectAlbumFieldsSql match the field names of
            // the album row class.
            foreach (album ab in connection.ExecuteDataList<album>(MediaDB5.selectAlbumFieldsSql))
            {
                try
                {
                    MusicCategory.CategoryRecord record = new MusicCategory.CategoryRecord();

                    ab.Fill(record);
                    records.Add(record);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(ab.name + " GetAlbums failed: ", ex);
                }
            }
            return records;
        }

        /// <summary>
        /// Unlike GetAlbums, there is no per-row try/catch here, so an exception in Fill ends the
        /// whole call.
        /// </summary>
        public ICollection<MusicCategory.CategoryRecord> GetArtists()
        {
            List<MusicCategory.CategoryRecord> records = new List<MusicCategory.CategoryRecord>();
            foreach (item_artist ia in connection.ExecuteDataList<item_artist>(selectArtistFieldsSql))
            {
                MusicCategory.CategoryRecord record = new MusicCategory.CategoryRecord();
                ia.Fill(record);
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// Playlists come back ordered by the container.name_order column, not by name text or id.
        /// </summary>
        public ICollection<Playlist.PlaylistRecord> GetPlaylists()
        {
            List<Playlist.PlaylistRecord> records = new List<Playlist.PlaylistRecord>();

            // A container whose Fill throws is logged with its name and left out of the result.
            foreach (container ctain in connection.ExecuteDataList<container>(MediaDB5.selectPlayListOrderSql))
            {
                try
                {
                    Playlist.PlaylistRecord record = new Playlist.PlaylistRecord();
                    ctain.Fill(record);
                    records.Add(record);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(ctain.name + " GetPlaylists failed: ", ex);
                }
            }
            return records;
        }

        /// <summary>
        /// Returns null when no container has the given container_pid.
        /// </summary>
        public Playlist.PlaylistRecord GetPlaylist(long playlistId)
        {
            container ctain = connection.ExecuteDataItem<container>(MediaDB5.selectPlayListByIdSql, new SQLiteParameter("@id", playlistId));
            if (ctain != null)
            {
                Playlist.PlaylistRecord record = new Playlist.PlaylistRecord();
                ctain.Fill(record);
                return record;
            }
            return null;
        }

        /// <summary>
        /// Returns the item pids of a playlist in stored order. iOS 10 and later keep one row per
        /// item, while earlier versions pack all pids into a single blob.
        /// </summary>
        public ICollection<long> GetPlaylistMediaIds(long playlistId)
        {
            List<long> ids = new List<long>();

            // Reads the version from the device again instead of using the cached osVersion.
            if (device.Info.ProductVersion.Major >= 10)
            {
                ids = connection.ExecuteList<long>(selectPlayListItemsByIdSql_iOS10, new SQLiteParameter("@id", playlistId));
            }
            else
            {
                // A missing playlist or a non-blob value gives null, and the method returns an
                // empty list.
                byte[] datas = connection.ExecuteScalar(selectPlayListItemsByIdSql, new SQLiteParameter("@id", playlistId)) as byte[];
                if (datas != null)
                {
                    // Each id is 8 bytes, read with BitConverter in the machine's byte order. A
                    // 24-byte blob yields 3 ids; a 20-byte blob yields 2, and its last 4 bytes are
                    // ignored.
                    for (int i = 0; i < (datas.Length / 8); i++)
                    {
                        long id = BitConverter.ToInt64(datas, i * 8);
                        ids.Add(id);
                    }
                }                
            }


            return ids;
        }

        /// <summary>
        /// Returns the largest short artwork id plus 4, or 1 when the table has none. For example,
        /// a maximum of 120 returns 124, and an empty table (MAX gives NULL, so DBNull) returns 1.
        /// </summary>
        public long GetMaxArtworkId()
        {
            string sql;
            // iOS 8 and later keep artwork ids in artwork.artwork_token; earlier versions use
            // artwork_info.cache_id.
            if (osVersion.Major >= 8)
            {
                sql = selectMaxArtworkIdIOS8Sql;
            }
            else
            {
                sql = selectMaxArtworkIdSql;
            }
            object id = connection.ExecuteScalar(sql);
            if (id != null && !(id is DBNull))
            {
                return Convert.ToInt64(id) + (long)4;
            }
            else
            {
                return (long)1;
            }
        }

        #endregion
        
        /// <summary>
        /// Holds a new pid, a new primary container pid and two language values. Create fills the
        /// pids with random ids from IOSUtils and sets both languages to -1.
        /// </summary>
        internal class DBInfo
        {
            public long pid;
            public long audioLanguage;
            public long primaryContainerPid;
            public long subtitleLanguage;

            public static DBInfo Create()
            {
                DBInfo info = new DBInfo();
                info.pid = IOSUtils.GenerateRandomLongId();
                info.audioLanguage = -1;
                info.primaryContainerPid = IOSUtils.GenerateRandomLongId();
                info.subtitleLanguage = -1;
                return info;
            }
        }

        #region Internal Class

        /// <summary>
        /// Raw media_kind codes from item_extra. ParseMediaKind uses them only when media_type does
        /// not match any case in ParseMediaType. Values such as Ringtones, Epub, PDF,
        /// AudioRecording and VoiceMemos have no branch there and leave the category unset.
        /// </summary>
        private enum media_kind
        {
            Audio = 0,
            Music = 1,
            Movie = 2,
            MovieEx = 3,
            Podcast = 12,
            AudioPodcast = 4,
            VideoPodcast = 6,
            Audiobook = 8,
            AudiobookEX = 10,
            AudioiTunesU = 0x200000,
            AudioiTunesUEx = 0x202000,
            VideoiTunesU = 0x200002,
            VideoiTunesUEx = 0x202002,
            VideoiTunesUEx2 = 0x202001,
            MusicVideo = 33,
            MusicVideoEx = 34,
            MusicVideoEx2 = 35,
            TVShow = 64,
            TVShowEx = 66,
            AudioRecording = 0x100000,
            HomeVideos = 0x400,
            HomeVideosEx = 0x402,
            PodcastEx = 0x2004,
            VideoPodcastEx = 0x2006,
            PodcastEx2 = 0x200c,
            Epub = 0x400000,
            PDF = 0x800000,
            Ringtones = 0x4000,
            VoiceMemos = 0x100001
        }
        /// <summary>
        /// Database media_type codes. Although the enum is marked Flags, ParseMediaType compares
        /// each value exactly, so a stored combination that is not listed here falls to its default
        /// branch.
        /// </summary>
        [Flags]
        private enum media_type
        {
            None = 0,
            AudioBook = 0x2,
            PodcastAudio = 0x4,
            Music = 0x8,
            iTunesUAudio = 0x20,
            PodcastVideo = 256,      //#define ZMEDIATYPE_PODCAST_VIDEO 0x100
            TVShow = 512,            //#define ZMEDIATYPE_TVSHOW 0x200
            MusicVideo = 1024,       //#define ZMEDIATYPE_MUSICVIDEO 0x400
            MusicVideoEx = 1032,
            Movie = 0x800,           //#define ZMEDIATYPE_MOVIE 0x800
            MovieEx = 2056,          //#define ZMEDIATYPE_MOVIE_EX (ZMEDIATYPE_MOVIE | ZMEDIATYPE_BASEVIDEO_EX)
            iTunesUDownVideo = 0x1000,
            iTunesUVideo = 0x1800,
            HomeVideos = 0x2000
        }

        /// <summary>
        /// One row of a media SELECT. The fields carry the column names and aliases of those
        /// queries. Columns absent from the query in use are not selected: is_video appears only in
        /// the iOS 7.0 text, artwork_path only in the iOS 8 texts, and artwork offset, length and
        /// format id only before iOS 8.
        /// </summary>
        private class item
        {
            [Obfuscation]
            public long item_pid;
            [Obfuscation]
            public long sync_id;
            [Obfuscation]
            public long account_id;
            [Obfuscation]
            public long purchase_history_id;
            [Obfuscation]
            public media_type media_type;
            [Obfuscation]
            public long album_pid;
            [Obfuscation]
            public long item_artist_pid;
            [Obfuscation]
            public long genre_id;
            [Obfuscation]
            public int user_rating;
            [Obfuscation]
            public int album_user_rating;
            [Obfuscation]
            public int season_number;
            [Obfuscation]
            public int bpm;
            [Obfuscation]
            public int year;
            [Obfuscation]
            public long total_time_ms;
            [Obfuscation]
            public long file_size;
            [Obfuscation]
            public int play_count_user;
            [Obfuscation]
            public int play_count_recent;
            [Obfuscation]
            public int sample_rate;
            [Obfuscation]
            public int bit_rate;
            [Obfuscation]
            public int track_number;
            [Obfuscation]
            public int track_count;
            [Obfuscation]
            public bool is_compilation;
            [Obfuscation]
            public int disc_number;
            [Obfuscation]
            public int disc_count;
            [Obfuscation]
            public int skip_count_user;
            [Obfuscation]
            public int skip_count_recent;
            [Obfuscation]
            public int relative_volume;
            [Obfuscation]
            public string title;
            [Obfuscation]
            public long base_location_id;
            [Obfuscation]
            public string location;
            [Obfuscation]
            public string path;
            [Obfuscation]
            public string item_artist;
            [Obfuscation]
            public string album;
            [Obfuscation]
            public string album_artist;
            [Obfuscation]
            public string category;
            [Obfuscation]
            public string comment;
            [Obfuscation]
            public string composer;
            [Obfuscation]
            public string description;
            [Obfuscation]
            public string genre;
            [Obfuscation]
            public string grouping;
            [Obfuscation]
            public string location_kind;
            [Obfuscation]
            public string feed_url;
            [Obfuscation]
            public string series_name;
            [Obfuscation]
            public string episode_id;
            /// <summary>
            /// A string so that it can hold either an artwork_cache_id or an iOS 8 artwork token,
            /// depending on the query.
            /// </summary>
            [Obfuscation]
            public string artwork_id;
            [Obfuscation]
            public media_kind media_kind;
            [Obfuscation]
            public long date_created;
            [Obfuscation]
            public long date_modified;
            [Obfuscation]
            public long date_released;
            [Obfuscation]
            public long date_purchased;
            [Obfuscation]
            public long date_played;
            [Obfuscation]
            public long date_skipped;
            [Obfuscation]
            public int artwork_format_id;
            [Obfuscation]
            public string artwork_path;
            [Obfuscation]
            public long artwork_offset;
            [Obfuscation]
            public long artwork_length;
            [Obfuscation]
            public long is_video;


            /// <summary>
            /// Copies the row into a MediaRecord, then sets the category and media type with
            /// ParseMediaType, then derives file name, path, extension and MIME type from location.
            /// Any exception in that last step is logged, and the record keeps everything set
            /// before it.
            /// </summary>
            public void Fill(PlayableMedia.MediaRecord record)
            {
                record.Id = this.item_pid;
                record.SyncId = this.sync_id;
                record.AlbumId = this.album_pid;
                record.ArtistId = this.item_artist_pid;
                record.GenreId = this.genre_id;
                record.ArtworkId = this.artwork_id;

                // A nonzero purchase_history_id or a zero sync_id marks the record as iCloud. For
                // example, purchase 0 with sync 500 gives iTunes, and purchase 0 with sync 0 gives
                // iCloud.
                if (this.purchase_history_id != 0 || sync_id == 0)
                {
                    record.Source = SyncSource.iCloud;
                }
                else
                {
                    record.Source = SyncSource.iTunes;
                }

                record.Rating = this.user_rating;
                record.AlbumRating = this.album_user_rating;
                record.Season = this.season_number;
                record.BPM = this.bpm;
                record.Year = this.year;
                // Converts milliseconds to seconds as a double, for example 215400 ms gives 215.4.
                record.Duration = this.total_time_ms / 1000d;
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
                record.properties[MediaPropertyKind.Artist] = this.item_artist;
                record.properties[MediaPropertyKind.Album] = this.album;
                record.properties[MediaPropertyKind.AlbumArtist] = this.album_artist;
                record.properties[MediaPropertyKind.Category] = this.category;
                record.properties[MediaPropertyKind.Comment] = this.comment;
                record.properties[MediaPropertyKind.Composer] = this.composer;
                record.properties[MediaPropertyKind.Description] = this.description;
                record.properties[MediaPropertyKind.Genre] = this.genre;
                record.properties[MediaPropertyKind.Grouping] = this.grouping;
                record.properties[MediaPropertyKind.LocationKind] = this.location_kind;
                record.properties[MediaPropertyKind.FeedURL] = this.feed_url;
                record.properties[MediaPropertyKind.SeriesName] = this.series_name;
                record.properties[MediaPropertyKind.EpisodeId] = this.episode_id;

                // Database dates are stored as numbers and converted through
                // DateTimeUtils.SmartToDateTime. The same conversion is applied to each of the six
                // dates.
                record.AddedTime = DateTimeUtils.SmartToDateTime((double)date_created);
                record.ModifiedTime = DateTimeUtils.SmartToDateTime((double)date_modified);
                record.ReleasedDate = DateTimeUtils.SmartToDateTime((double)date_released);
                record.PurchasedDate = DateTimeUtils.SmartToDateTime((double)date_purchased);
                record.PlayedDate = DateTimeUtils.SmartToDateTime((double)date_played);
                record.SkippedDate = DateTimeUtils.SmartToDateTime((double)date_skipped);
                record.artwork_path = this.artwork_path;
                record.artwork_offset = this.artwork_offset;
                record.artwork_length = this.artwork_length;
                record.artwork_format_id = this.artwork_format_id;
                // Any positive file size counts as synced. A size of zero or a negative size does
                // not.
                record.IsSynced = this.file_size > 0;

                record.is_video = this.is_video != 0;

                // Must run after is_video is copied, because the media_kind fallback uses
                // record.is_video to tell MovieEx video from audio.
                ParseMediaType(record);

                try
                {
                    record.FileName = UnixPath.GetFileName(this.location);
                    // The path joins base_location.path and the item location. For example, "a/b"
                    // and "x.mp3" combine into one path whose file name is "x.mp3" and whose
                    // extension, without the dot, is "mp3".
                    record.Path = UnixPath.Combine(this.path, this.location);
                    record.Extension = UnixPath.GetExtension(this.location).TrimStart(new char[] { '.' });
                    record.MimeType = MimeTypes.MimeTypeByExtension(record.Extension);
                    // The iOS 8 queries do not select location_kind, so for them the kind label
                    // always comes from the file extension.
                    if (string.IsNullOrEmpty(this.location_kind))
                    {
                        record.properties[MediaPropertyKind.LocationKind] = this.GetMediaKind(record.Extension);
                    }                    
                }
                catch (Exception ex)
                {
                    Loger.Write("MediaItem Fill Error: ", ex);
                }
            }
            /// <summary>
            /// Sets Category and MediaType from an exact media_type match. Any unmatched value,
            /// such as 0 or an unlisted combination, returns early through ParseMediaKind instead.
            /// </summary>
            private void ParseMediaType(PlayableMedia.MediaRecord record)
            {
                MediaCategoryType mediaCategory;
                switch (media_type)
                {
                    case media_type.Music:
                        mediaCategory = MediaCategoryType.Music;
                        break;
                    case media_type.Movie:
                    case media_type.MovieEx:
                        mediaCategory = MediaCategoryType.Movie;
                        record.is_video = true;
                        break;
                    case media_type.MusicVideo:
                    case media_type.MusicVideoEx:
                        mediaCategory = MediaCategoryType.MusicVideo;
                        break;
                    case media_type.TVShow:
                        mediaCategory = MediaCategoryType.TVShow;
                        break;
                    case media_type.PodcastAudio:
                    case media_type.PodcastVideo:
                        mediaCategory = MediaCategoryType.Podcast;
                        break;
                    case media_type.iTunesUAudio:
                    case media_type.iTunesUDownVideo:
                    case media_type.iTunesUVideo:
                        mediaCategory = MediaCategoryType.iTunesU;
                        break;
                    case media_type.AudioBook:
                        mediaCategory = MediaCategoryType.AudioBook;
                        break;
                    case media_type.HomeVideos:
                        mediaCategory = MediaCategoryType.HomeVideo;
                        record.is_video = true;
                        break;
                    default:            // 老版本iOS media_type=0
                        ParseMediaKind(record);
                        return;
                }
                // Reached only after one of the named cases. The second switch then chooses Audio
                // or Video and marks every video type as is_video.
                record.Category = mediaCategory;
                switch (media_type)
                {
                    case media_type.AudioBook:
                    case media_type.PodcastAudio:
                    case media_type.Music:
                    case media_type.iTunesUAudio:
                        record.MediaType = MediaType.Audio;
                        break;
                    case media_type.PodcastVideo:
                    case media_type.TVShow:
                    case media_type.MusicVideo:
                    case media_type.MusicVideoEx:
                    case media_type.Movie:
                    case media_type.MovieEx:
                    case media_type.iTunesUDownVideo:
                    case media_type.iTunesUVideo:
                    case media_type.HomeVideos:
                        record.MediaType = MediaType.Video;
                        record.is_video = true;
                        break;
                }
                
            }

            /// <summary>
            /// Fallback mapping from media_kind. The default branch returns without touching
            /// Category or MediaType, so those keep whatever values the record already had.
            /// </summary>
            private void ParseMediaKind(PlayableMedia.MediaRecord record)
            {
                MediaCategoryType mediaCategory;
                switch (media_kind)
                {
                    case media_kind.Audio:
                    case media_kind.Music:
                        mediaCategory = MediaCategoryType.Music;
                        break;
                    case media_kind.Movie:
                        mediaCategory = MediaCategoryType.Movie;
                        break;
                    // MovieEx alone has no fixed category. It becomes Movie when is_video is true
                    // and Music otherwise. is_video was filled from the item.is_video column, and
                    // only the iOS 7.0 query selects that column.
                    case media_kind.MovieEx:
                        if (record.is_video)
                        {
                            mediaCategory = MediaCategoryType.Movie;
                        }
                        else
                        {
                            mediaCategory = MediaCategoryType.Music;
                        }
                        break;
                    case media_kind.AudioPodcast:
                    case media_kind.VideoPodcast:
                    case media_kind.Podcast:
                    case media_kind.PodcastEx:
                    case media_kind.VideoPodcastEx:
                    case media_kind.PodcastEx2:
                        mediaCategory = MediaCategoryType.Podcast;
                        break;
                    case media_kind.Audiobook:
                    case media_kind.AudiobookEX:
                        mediaCategory = MediaCategoryType.AudioBook;
                        break;
                    case media_kind.AudioiTunesU:
                    case media_kind.VideoiTunesU:
                    case media_kind.AudioiTunesUEx:
                    case media_kind.VideoiTunesUEx2:
                    case media_kind.VideoiTunesUEx:
                        mediaCategory = MediaCategoryType.iTunesU;
                        break;
                    case media_kind.MusicVideo:
                    case media_kind.MusicVideoEx:
                    case media_kind.MusicVideoEx2:
                        mediaCategory = MediaCategoryType.MusicVideo;
                        break;
                    case media_kind.TVShow:
                    case media_kind.TVShowEx:
                        mediaCategory = MediaCategoryType.TVShow;
                        break;
                    case media_kind.HomeVideos:
                    case media_kind.HomeVideosEx:
                        mediaCategory = MediaCategoryType.HomeVideo;
                        break;
                    default:
                        return;
                }
                record.Category = mediaCategory;
                // Sets the media type for every category case above. Kinds such as AudioPodcast
                // are Audio, while Podcast, PodcastEx, VideoPodcast and the video iTunes U kinds
                // are Video.
                switch (media_kind)
                {
                    case media_kind.MovieEx:
                        if (record.is_video)
                        {
                            record.MediaType = MediaType.Video;
                        }
                        else
                        {
                            record.MediaType = MediaType.Audio;
                        }
                        break;
                    case media_kind.Audio:
                    case media_kind.Music:
                    case media_kind.AudioPodcast:
                    case media_kind.Audiobook:
                    case media_kind.AudiobookEX:
                    case media_kind.AudioiTunesU:
                    case media_kind.AudioiTunesUEx:
                        record.MediaType = MediaType.Audio;
                        break;
                    case media_kind.Movie:
                    case media_kind.VideoPodcast:
                    case media_kind.Podcast:
                    case media_kind.MusicVideo:
                    case media_kind.MusicVideoEx:
                    case media_kind.MusicVideoEx2:
                    case media_kind.TVShow:
                    case media_kind.TVShowEx:
                    case media_kind.HomeVideos:
                    case media_kind.HomeVideosEx:
                    case media_kind.PodcastEx:
                    case media_kind.VideoPodcastEx:
                    case media_kind.PodcastEx2:
                    case media_kind.VideoiTunesU:
                    case media_kind.VideoiTunesUEx2:
                    case media_kind.VideoiTunesUEx:
                        record.MediaType = MediaType.Video;
                        break;
                }                
            }

            /// <summary>
            /// Maps a lower-cased file extension to a kind label. For example, "M4B" gives "AAC
            /// Audio", and an unknown or empty extension gives "MPEG Audio".
            /// </summary>
            private string GetMediaKind(string extension)
            {
                string suffix = extension.ToLower();
                switch (suffix)
                {
                    case "mp4":
                    case "m4v":
                    case "m4p":
                    case "3gp":
                        return "MPEG-4 Video";
                    case "mp3":
                    case "aac":
                        return "MPEG Audio";
                    case "m4a":
                    case "m4b":
                        return "AAC Audio";
                    case "wav":
                        return "WAV Audio";
                    case "m4r":
                        return "Ringtone";
                    case "mov":
                        return "QuickTime Video";
                    case "aif":
                        return "AIFF Audio";
                    default:
                        return "MPEG Audio";
                }

            }
        }

        /// <summary>
        /// One row of the container SELECT texts, meaning one playlist or folder.
        /// </summary>
        private class container
        {
            [Obfuscation]
            public long container_pid;
            [Obfuscation]
            public long parent_pid;
            [Obfuscation]
            public long date_created;
            [Obfuscation]
            public long date_modified;
            [Obfuscation]
            public string description;
            [Obfuscation]
            public string name;
            [Obfuscation]
            public bool smart_is_folder;
            [Obfuscation]
            public bool smart_is_dynamic;
            [Obfuscation]
            public bool smart_is_genius;
            [Obfuscation]
            public bool is_hidden;
            [Obfuscation]
            public bool has_been_shuffled;
            [Obfuscation]
            public bool is_reversed;
            [Obfuscation]
            public bool shuffle_items;
            [Obfuscation]
            public int play_order;
            [Obfuscation]
            public byte[] smart_criteria;
            [Obfuscation]
            public int album_field_order;
            [Obfuscation]
            public DistinguishedKind distinguished_kind;
            [Obfuscation]
            public long store_cloud_id;

            /// <summary>
            /// Copies the playlist fields and builds the PlaylistType flags from the container's
            /// booleans.
            /// </summary>
            public void Fill(Playlist.PlaylistRecord record)
            {
                record.Id = this.container_pid;
                record.parentid = this.parent_pid;
                record.CreateTime = DateTimeUtils.SmartToDateTime((double)this.date_created);
                record.modifiedTime = DateTimeUtils.SmartToDateTime((double)this.date_modified);
                record.description = this.description;
                record.Title = this.name;
                // Only smart_is_dynamic makes the playlist an AutoPlaylist. Folder and genius
                // flags do not change kind.
                if (this.smart_is_dynamic)
                {
                    record.kind = MediaFolderKind.AutoPlaylist;
                }
                else
                {
                    record.kind = MediaFolderKind.Normal;
                }
                // Flags accumulate independently. For example, a hidden container with
                // distinguished kind None gets both Podcast and Invisible, and a hidden container
                // with any other kind gets only Invisible.
                PlaylistType type = PlaylistType.None;
                if (this.smart_is_folder)
                {
                    type |= PlaylistType.Folder;
                }
                if (this.distinguished_kind == DistinguishedKind.None && this.is_hidden)
                {
                    type |= PlaylistType.Podcast;
                }
                if (this.smart_is_genius)
                {
                    type |= PlaylistType.Genius;
                }
                if (this.is_hidden)
                {
                    type |= PlaylistType.Invisible;
                }
                if (this.has_been_shuffled)
                {
                    type |= PlaylistType.Shuffled;
                }
                if (this.is_reversed)
                {
                    type |= PlaylistType.Reversed;
                }
                // The shuffle_items column sets the Album flag of PlaylistType.
                if (this.shuffle_items)
                {
                    type |= PlaylistType.Album;
                }
                record.type = type;

                record.playOrder = this.play_order;
                record.smartCriteria = this.smart_criteria;

                record.AlbumFieldOrder = this.album_field_order;
                record.DistinguishedKind = this.distinguished_kind;
                record.StoreCloudId = this.store_cloud_id;
            }
        }

        /// <summary>
        /// Row for selectAlbumFieldsSql, whose aliases id, name and feedurl match these fields.
        /// </summary>
        private class album
        {
            [Obfuscation]
            public long id;
            [Obfuscation]
            public string name;
            [Obfuscation]
            public string feedurl;

            public void Fill(MusicCategory.CategoryRecord record)
            {
                record.id = this.id;
                record.title = this.name;
                record.feedUrl = this.feedurl;
            }
        }

        /// <summary>
        /// Row for selectArtistFieldsSql, which aliases item_artist_pid and item_artist as id and
        /// name.
        /// </summary>
        private class item_artist
        {
            [Obfuscation]
            public long id;
            [Obfuscation]
            public string name;

            public void Fill(MusicCategory.CategoryRecord record)
            {
                record.id = this.id;
                record.title = this.name;
            }
        }

        /// <summary>
        /// In-memory index over one full load of media, ringtones and recordings. Media lookups
        /// never go back to the database after construction, but playlist calls still pass through
        /// to it.
        /// </summary>
        private class MediaDBDict : IMediaDBDict
        {
            public MediaDBDict(IMediaDB mediaDB)
            {
                this.mediaDB = mediaDB;

                // Loads everything once in the constructor. Changes made to the database later are
                // not seen by this instance.
                allmedias = mediaDB.GetMedias(MediaCategoryType.VideoAudio | MediaCategoryType.Ringtone | MediaCategoryType.Recording);
                foreach (PlayableMedia.MediaRecord m in allmedias)
                {
                    // Each record is indexed under its sync id and, if different, also under its
                    // item pid. For example, sync 500 with pid 42 gives two keys. Before iOS 7
                    // sync equals pid, so there is one key. A later record with the same key
                    // replaces an earlier one.
                    long synId = m.SyncId;
                    if (synId != 0)
                    {
                        dict[synId] = m;
                    }
                    long itemPid = m.Id;
                    if (itemPid != 0 && itemPid != synId)
                    {
                        dict[itemPid] = m;
                    }
                }
            }
            private IMediaDB mediaDB;
            private ICollection<PlayableMedia.MediaRecord> allmedias;
            /// <summary>
            /// Keys are sync ids and item pids mixed in one table, so an item pid that equals
            /// another record's sync id resolves to whichever record was stored last.
            /// </summary>
            private Dictionary<long, PlayableMedia.MediaRecord> dict = new Dictionary<long, PlayableMedia.MediaRecord>();

            /// <summary>
            /// Returns null when the id is not present.
            /// </summary>
            public PlayableMedia.MediaRecord GetMedia(long mediaId)
            {
                PlayableMedia.MediaRecord media = null;
                dict.TryGetValue(mediaId, out media);
                return media;
            }
            public ICollection<PlayableMedia.MediaRecord> GetMedias(MediaCategoryType types)
            {
                // An exact VideoAudio request returns the whole cached list, which also includes
                // the ringtones and recordings loaded in the constructor.
                if (types == MediaCategoryType.VideoAudio)
                {
                    return allmedias;
                }

                List<PlayableMedia.MediaRecord> list = new List<PlayableMedia.MediaRecord>();
                foreach (PlayableMedia.MediaRecord m in allmedias)
                {
                    MediaCategoryType t = m.Category;
                    // Keeps a record only when all of its category bits are among the requested
                    // ones. For example, Music passes a Music|Podcast request. A record whose
                    // Category has no bits set passes any filter.
                    if ((t & types) == t)
                    {
                        list.Add(m);
                    }
                }
                return list;
            }
            /// <summary>
            /// Not cached. Each call queries the database again through the wrapped IMediaDB.
            /// </summary>
            public ICollection<Playlist.PlaylistRecord> GetPlaylists()
            {
                return mediaDB.GetPlaylists();
            }
            public ICollection<long> GetPlaylistMediaIds(long playlistId)
            {
                return mediaDB.GetPlaylistMediaIds(playlistId);
            }
        }
        #endregion
    }
}

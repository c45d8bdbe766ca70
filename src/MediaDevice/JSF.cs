/*
 * Reads a device's SQLite media library and turns its rows into the program's record types. Item
 * rows are queried with a select chosen from the cached OS version and an optional media_type
 * filter, then copied into APF.MediaRecord objects whose category and media type come from the
 * item's media_type, or from its media_kind when media_type matches no named value. Album, artist
 * and container rows are copied into their own types in the same way, and container membership is
 * read either as rows or as a packed blob of 64-bit ids, depending on the OS version. MediaCache
 * loads every record once and indexes it by sync id and by item id for lookups. Every query goes
 * through the one ZKK instance created in the constructor, which Dispose releases.
 */
namespace MediaDevice
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Data.SQLite;

    /// <summary>
    /// Holds the device, its OS version captured once at construction, and the database wrapper.
    /// Every query method below depends on osVersion to choose which SQL text to run.
    /// </summary>
    internal class JSF : XPF, IDisposable
    {
        /// <summary>
        /// Kept so that FB can read the version live and AB can pass the device to GOF and DOF.
        /// </summary>
        private XYE device;
        /// <summary>
        /// Copied from device.I.I in the constructor. A later change on the device is not seen
        /// here.
        /// </summary>
        private Version osVersion;
        private string databasePath;
        /// <summary>
        /// Created in the constructor and shared by every query method. Dispose(true) calls its I()
        /// method.
        /// </summary>
        private ZKK database;
        /// <summary>
        /// Eight category flags that count as the whole library. Z, QueryItems and MediaCache.Z
        /// compare with ==, so only this exact combination skips the media_type filter. AB instead
        /// tests for any overlap. Ebook and Audiobook are left out and are handled by separate
        /// readers in AB.
        /// </summary>
        private const ZALRELIN.Device.MediaCategoryType LibraryCategories = ZALRELIN.Device.MediaCategoryType.Audio | ZALRELIN.Device.MediaCategoryType.Video | ZALRELIN.Device.MediaCategoryType.Music | ZALRELIN.Device.MediaCategoryType.ITunesU | ZALRELIN.Device.MediaCategoryType.Contacts | ZALRELIN.Device.MediaCategoryType.Calender | ZALRELIN.Device.MediaCategoryType.Image | ZALRELIN.Device.MediaCategoryType.Tvshow;
        private const string CountAllSql = "select count(*) as count from item";
        /// <summary>
        /// The {0} slot takes a list of integer media_type values, such as the output of
        /// JoinMediaTypes.
        /// </summary>
        private const string CountByTypeSql = "select count(*) as count from item where media_type in ({0})";
        private const string MediaTypeFilter = " where item.media_type in ({0})";
        private const string ItemIdFilter = " where item.item_pid = @id";
        private const string ItemOrSyncIdFilter = " where item.item_pid = @id or item_store.sync_id=@id";
        private const string SyncIdFilter = " where item_store.sync_id = @id ";
        private const string ContainerSelectSql = "select container.container_pid, container.parent_pid, container.date_created, container.description, container.name, container.smart_is_folder, container.smart_is_dynamic, container.smart_is_genius, container.is_hidden, container.date_modified, container.has_been_shuffled, container.is_reversed , container.play_order, container.shuffle_items, container.smart_criteria, container.album_field_order, container.distinguished_kind, container.store_cloud_id from container ";
        private const string ContainerOrderedSql = "select container.container_pid, container.parent_pid, container.date_created, container.description, container.name, container.smart_is_folder, container.smart_is_dynamic, container.smart_is_genius, container.is_hidden, container.date_modified, container.has_been_shuffled, container.is_reversed , container.play_order, container.shuffle_items, container.smart_criteria, container.album_field_order, container.distinguished_kind, container.store_cloud_id from container  order by container.name_order ASC";
        private const string ContainerByIdSql = "select container.container_pid, container.parent_pid, container.date_created, container.description, container.name, container.smart_is_folder, container.smart_is_dynamic, container.smart_is_genius, container.is_hidden, container.date_modified, container.has_been_shuffled, container.is_reversed , container.play_order, container.shuffle_items, container.smart_criteria, container.album_field_order, container.distinguished_kind, container.store_cloud_id from container  where container.container_pid = @id";
        /// <summary>
        /// Returns container membership as one row per item_pid, in contrast to the packed blob
        /// read by the next query.
        /// </summary>
        private const string ContainerItemSql = "select item_pid from container_item where container_pid = @id";
        /// <summary>
        /// Returns one blob column, aliased itemsdata, for a container. FB decodes such a blob
        /// eight bytes at a time.
        /// </summary>
        private const string ContainerItemsDataSql = "select container_items.item_pid_data as itemsdata from container_items where container_items.container_pid = @id";
        private const string ItemExtraCountSql = "select count(*) from item_extra where item_pid = @pid";
        private const string AlbumSql = "select album.album_pid as id, album.album as name, album.feed_url as feedurl from album";
        private const string ArtistSql = "select item_artist.item_artist_pid as id, item_artist.item_artist as name from item_artist";
        private const string ArtworkInfoSql = "select cache_id as id,format_id as format_id,offset as offset,length as length,extra_length as extra_length, sub_rect_width as width,sub_rect_height as height,sub_rect_origin_x as x, sub_rect_origin_y as y from artwork_info ";
        private const string ArtworkInfoByIdSql = "select cache_id as id,format_id as format_id,offset as offset,length as length,extra_length as extra_length, sub_rect_width as width,sub_rect_height as height,sub_rect_origin_x as x, sub_rect_origin_y as y from artwork_info  where cache_id = @id and format_id = @formatid";
        /// <summary>
        /// Only cache_id values whose text form is shorter than ten characters count toward the
        /// maximum. Taking abs means negative ids count by their size.
        /// </summary>
        private const string MaxArtworkCacheIdSql = "select max(abs(cache_id)) as [id] from artwork_info where length(cache_id) < 10";
        /// <summary>
        /// Works like the cache-id query, but on artwork.artwork_token. The choice between the two
        /// is made by OS major version in GB.
        /// </summary>
        private const string MaxArtworkTokenSql = "select max(abs(artwork_token)) as [id] from artwork where length(artwork_token) < 10";
        /// <summary>
        /// The where clause on item_artwork drops artwork rows that have no matching item, so in
        /// practice this behaves like an inner join.
        /// </summary>
        private const string ArtworkByItemSql = "select artwork.artwork_token as id, artwork.relative_path as path from artwork left join item_artwork on artwork.artwork_token = item_artwork.best_artwork_token where item_artwork.item_pid = @id";
        /// <summary>
        /// Every join is a left join, so an item appears even when its extra, store, stats or
        /// artwork rows are missing. The artwork_info join is limited to one format_id, so it
        /// yields at most one artwork row per cache id for that format.
        /// </summary>
        private const string ItemSelectSql = " select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id,item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item_extra.artwork_cache_id as artwork_id,  item_extra.date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , item_extra.is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate , item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, location_kind.kind as location_kind, album_artist.album_artist ,artwork_info.format_id as artwork_format_id, artwork_info.offset as artwork_offset, artwork_info.length as artwork_length from item left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on  item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on item.genre_id =genre.genre_id left join item_stats on item.item_pid = item_stats.item_pid left join category on item_extra.category_id = category.category_id left join composer on item.composer_pid = composer.composer_pid left join location_kind on item_extra.location_kind_id = location_kind.location_kind_id left join artwork_info on item_extra.artwork_cache_id=artwork_info.cache_id and artwork_info.format_id=268500717 ";
        /// <summary>
        /// Same as the previous select, with item.is_video added. ItemRow.CopyTo turns that column
        /// into record.is_video.
        /// </summary>
        private const string ItemSelectWithVideoSql = " select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id, item.is_video,item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item_extra.artwork_cache_id as artwork_id,  item_extra.date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , item_extra.is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate , item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, location_kind.kind as location_kind, album_artist.album_artist ,artwork_info.format_id as artwork_format_id, artwork_info.offset as artwork_offset, artwork_info.length as artwork_length from item left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on  item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on item.genre_id =genre.genre_id left join item_stats on item.item_pid = item_stats.item_pid left join category on item_extra.category_id = category.category_id left join composer on item.composer_pid = composer.composer_pid left join location_kind on item_extra.location_kind_id = location_kind.location_kind_id left join artwork_info on item_extra.artwork_cache_id=artwork_info.cache_id and artwork_info.format_id=268500717 ";
        /// <summary>
        /// Artwork comes through item_artwork.best_artwork_token and artwork.relative_path instead
        /// of artwork_info. is_podcast and is_itunes_u are fixed at 0.
        /// </summary>
        private const string ItemSelectArtworkSql = "select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id, 0 as is_podcast, 0 as is_itunes_u,item_artwork.best_artwork_token as artwork_id, item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item_extra.date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , item_extra.is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate, item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, album_artist.album_artist, artwork.relative_path as artwork_path from item left join item_artwork on item.item_pid = item_artwork.item_pid  left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on genre.genre_id = item.genre_id left join item_stats on item_stats.item_pid = item.item_pid left join category on category.category_id = item_extra.category_id left join composer on composer.composer_pid = item.composer_pid left join artwork on item_artwork.best_artwork_token=artwork.artwork_token ";
        /// <summary>
        /// Artwork is joined through the artwork_token table on entity_pid. item.date_added is
        /// aliased to date_created and is_compilation is fixed at 0, so rows from this text always
        /// copy with Compilation false.
        /// </summary>
        private const string ItemSelectArtworkTokenSql = "select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id, 0 as is_podcast, 0 as is_itunes_u,artwork.artwork_token as artwork_id, item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item.date_added as date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , 0 as is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate, item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, album_artist.album_artist, artwork.relative_path as artwork_path from item left join artwork_token on item.item_pid = artwork_token.entity_pid left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on genre.genre_id = item.genre_id left join item_stats on item_stats.item_pid = item.item_pid left join category on category.category_id = item_extra.category_id left join composer on composer.composer_pid = item.composer_pid left join artwork on artwork_token.artwork_token=artwork.artwork_token ";
        /// <summary>
        /// Collapses rows that share an item_pid. Such rows can arise when a left join matches more
        /// than one row.
        /// </summary>
        private const string GroupByItemSql = " group by item.item_pid ";
        /// <summary>
        /// Store, playback and video columns are read from item_extra, and item_pid is aliased to
        /// sync_id while purchase_history_id is fixed at 0. For a row from this text with item_pid
        /// 42, CopyTo gets sync_id 42 and purchase_history_id 0, so it takes the NRF.I source
        /// branch.
        /// </summary>
        private const string LegacyItemSelectSql = "select item.item_pid, item.media_type, item.disc_number , item.track_number ,item.base_location_id, item.item_pid as sync_id, 0 as purchase_history_id, 0 as account_id, item.album_pid, item.item_artist_pid, item.genre_id, item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms,  item_extra.artwork_cache_id as artwork_id,  item_extra.date_created,item_extra.date_modified , item_extra.date_released, item_extra.date_purchased, item_extra.feed_url, item_extra.season_number, item_extra.is_podcast, item_extra.is_itunes_u, item_extra.file_size, item_extra.grouping, item_extra.sample_rate, item_extra.bit_rate , item_extra.episode_id, item_extra.disc_count, item_extra.track_count, item_extra.store_kind, item_extra.media_kind , item_extra.is_compilation , item_extra.year ,item_extra.relative_volume, item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, location_kind.kind as location_kind, album_artist.album_artist ,artwork_info.format_id as artwork_format_id, artwork_info.offset as artwork_offset, artwork_info.length as artwork_length from item left join item_extra on item.item_pid = item_extra.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on genre.genre_id = item.genre_id left join item_stats on item_stats.item_pid = item.item_pid left join category on category.category_id = item.category_id left join composer on composer.composer_pid = item.composer_pid left join location_kind on location_kind.location_kind_id = item.location_kind_id left join artwork_info on item_extra.artwork_cache_id=artwork_info.cache_id  and artwork_info.format_id=24510838";

        public JSF(XYE device, string databasePath)
        {
            this.device = device;
            // This is a snapshot. FB is the only member that reads device.I.I again.
            this.osVersion = device.I.I;
            this.databasePath = databasePath;
            this.database = new ZKK(databasePath);
        }

        /// <summary>
        /// Finalization passes false, and Dispose(bool) acts only when disposing is true, so the
        /// finalizer never calls into the database wrapper.
        /// </summary>
        ~JSF()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Suppresses finalization after the managed release so the finalizer does not run as well.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path releases the wrapper. The field is not cleared
        /// afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && (this.database != null))
            {
                this.database.I();
            }
        }

        /// <summary>
        /// True when the database file exists at the path given to the constructor. It does not
        /// open or query it.
        /// </summary>
        public bool I
        {
            get
            {
                return System.IO.File.Exists(this.databasePath);
            }
        }
        /// <summary>
        /// Expands category flags into the item media_type values they cover. The list is built in
        /// a fixed order. For example, Video|Music yields Video, VideoMixed, Music, MusicExtra.
        /// Ebook, Audiobook or any flag not tested here adds nothing, so a category made only of
        /// those flags yields an empty array.
        /// </summary>
        private ItemMediaType[] GetMediaTypes(ZALRELIN.Device.MediaCategoryType category)
        {
            List<ItemMediaType> list = new List<ItemMediaType>();
            if ((category & ZALRELIN.Device.MediaCategoryType.Audio) == ZALRELIN.Device.MediaCategoryType.Audio)
            {
                list.Add(ItemMediaType.Audio);
            }
            // Video, Contacts, ITunesU and Music each map to several stored values, so one
            // category flag can match rows of more than one media_type.
            if ((category & ZALRELIN.Device.MediaCategoryType.Video) == ZALRELIN.Device.MediaCategoryType.Video)
            {
                list.Add(ItemMediaType.Video);
                list.Add(ItemMediaType.VideoMixed);
            }
            if ((category & ZALRELIN.Device.MediaCategoryType.Image) == ZALRELIN.Device.MediaCategoryType.Image)
            {
                list.Add(ItemMediaType.Image);
            }
            if ((category & ZALRELIN.Device.MediaCategoryType.Contacts) == ZALRELIN.Device.MediaCategoryType.Contacts)
            {
                list.Add(ItemMediaType.Contacts);
                list.Add(ItemMediaType.ContactsMixed);
            }
            if ((category & ZALRELIN.Device.MediaCategoryType.Calender) == ZALRELIN.Device.MediaCategoryType.Calender)
            {
                list.Add(ItemMediaType.Calender);
            }
            if ((category & ZALRELIN.Device.MediaCategoryType.Tvshow) == ZALRELIN.Device.MediaCategoryType.Tvshow)
            {
                list.Add(ItemMediaType.Tvshow);
            }
            if ((category & ZALRELIN.Device.MediaCategoryType.ITunesU) == ZALRELIN.Device.MediaCategoryType.ITunesU)
            {
                list.Add(ItemMediaType.ITunesU);
                list.Add(ItemMediaType.ITunesUVideo);
                list.Add(ItemMediaType.ITunesUMixed);
            }
            if ((category & ZALRELIN.Device.MediaCategoryType.Music) == ZALRELIN.Device.MediaCategoryType.Music)
            {
                list.Add(ItemMediaType.Music);
                list.Add(ItemMediaType.MusicExtra);
            }
            // Keeps the order in which the flags were tested, not the order of the flag bits.
            return list.ToArray();
        }

        /// <summary>
        /// Turns the enum values into their integers before joining. For Video|Music the list is
        /// 2048, 2056, 4, 256, joined by CVK.I with the separator from VZF.I(39351).
        /// </summary>
        private string JoinMediaTypes(ItemMediaType[] mediaTypes)
        {
            List<int> list = new List<int>();
            foreach (ItemMediaType mediaType in mediaTypes)
            {
                list.Add((int)mediaType);
            }
            // The joined text is placed inside an "in (...)" list by the callers, so each element
            // must be a bare integer.
            return CVK.I<int>(VZF.I(39351), list);
        }

        /// <summary>
        /// Returns the int that the database wrapper yields for a counting query.
        /// </summary>
        public int Z(ZALRELIN.Device.MediaCategoryType category)
        {
            // Exact equality is needed here. LibraryCategories|Ebook, or Audio alone, falls
            // through to the filtered query built from GetMediaTypes.
            if (category == LibraryCategories)
            {
                return this.database.Z(VZF.I(39354), new SQLiteParameter[0]);
            }
            ItemMediaType[] mediaTypes = this.GetMediaTypes(category);
            string str = this.JoinMediaTypes(mediaTypes);
            // The Ebook and Audiobook flags contribute no media_type values, so they do not affect
            // this count.
            return this.database.Z(string.Format(VZF.I(39423), str), new SQLiteParameter[0]);
        }

        /// <summary>
        /// Collects records in three stages: the library item rows when category overlaps
        /// LibraryCategories, then the collection from GOF when Ebook is set, then the one from DOF
        /// when Audiobook is set. A failure on one item row is passed to VPK.I and that row is
        /// skipped. An exception thrown by QueryItems itself is not caught here.
        /// </summary>
        public ICollection<APF.MediaRecord> AB(ZALRELIN.Device.MediaCategoryType category)
        {
            List<APF.MediaRecord> list = new List<APF.MediaRecord>();
            // This is an overlap test, unlike the equality test in Z. Any one library flag is
            // enough to run QueryItems, which then does its own filtering.
            if ((category & LibraryCategories) != 0)
            {
                foreach (ItemRow row in this.QueryItems(category))
                {    
                    try
                    {          
                        // On OS major 7 and later, rows whose base_location_id is 200 or less are
                        // skipped. For example, base_location_id 150 is skipped on 7.1 and kept on
                        // 6.1.
                        if ((row.base_location_id <= 200L))
                        {
                            if (this.osVersion.Major >= 7)
                            {
                                continue;
                            }
                        }

                        // Rows without a location are dropped, so every record from this path has
                        // a location for CopyTo's file-name step.
                        if (!string.IsNullOrEmpty(row.location))
                        {

                            APF.MediaRecord item = new APF.MediaRecord();
                            
                            // If CopyTo throws before returning, the Add below is not reached and
                            // the partly filled record is discarded.
                            row.CopyTo(item);

                            list.Add(item);
                        }

                    }
                    catch (Exception exception)
                    {
                        // The message is built from the row's title and media_type, so a skipped
                        // row can still be traced.
                        VPK.I(string.Format(VZF.I(39546), row.title, row.media_type), exception);
                    }
                }
            }
            // The result of GOF(...).I() is appended only when it holds items. An empty collection
            // adds nothing.
            if ((category & ZALRELIN.Device.MediaCategoryType.Ebook) == ZALRELIN.Device.MediaCategoryType.Ebook)
            {
                ICollection<APF.MediaRecord> collection = new GOF(this.device).I();
                if (collection.Count > 0)
                {
                    list.AddRange(collection);
                }
            }
            // Audiobook records are appended after Ebook records, so the list order is library
            // items, then Ebook, then Audiobook.
            if ((category & ZALRELIN.Device.MediaCategoryType.Audiobook) == ZALRELIN.Device.MediaCategoryType.Audiobook)
            {
                ICollection<APF.MediaRecord> collection2 = new DOF(this.device).I();
                if (collection2.Count > 0)
                {
                    list.AddRange(collection2);
                }
            }
            return list;
        }

        /// <summary>
        /// Building the cache calls AB right away on this library, so the full item load happens in
        /// this call, not at first lookup.
        /// </summary>
        public YPF IB()
        {
            return new MediaCache(this);
        }

        /// <summary>
        /// Fetches one item row by id and copies it into a new record, or returns null when no row
        /// comes back. Unlike AB, it skips neither low base_location_id values nor empty locations.
        /// </summary>
        public APF.MediaRecord HB(long id)
        {
            string str;
            // Picks the select text: for major 8 and above, the TDG.I(osVersion, 8.4) result
            // decides; 7.0 uses 48903 and 7.1 or later 7.x uses 53885; anything below 7 uses
            // 58837. For example, 7.0 takes 48903 and 6.1 takes 58837.
            if (this.osVersion.Major >= 8)
            {
                if (TDG.I(this.osVersion, new Version(8, 4)))
                {
                    str = VZF.I(39601);
                }
                else
                {
                    str = VZF.I(44243);
                }                
            }
            else
            {
                // This branch only runs below major 8, so ">= 7" here means exactly major 7, as in
                // QueryItems.
                if (this.osVersion.Major >= 7)
                {
                    if (this.osVersion.Minor < 1)
                    {
                        str = VZF.I(48903);
                    }
                    else
                    {
                        str = VZF.I(53885);
                    }
                }
                else
                {
                    str = VZF.I(58837);
                }
            }
            // The filter suffix follows the same TDG.I test as the select choice but ignores the
            // major version. On a 7.x device both the 7.x select and this test decide
            // independently.
            if (TDG.I(this.osVersion, new Version(8, 4)))
            {
                str = ZAG.I(str, VZF.I(63359));
            }
            else
            {
                str = ZAG.I(str, VZF.I(63464));
            }

            // The parameter name comes from VZF.I(63517), the same name EB and FB use for their id
            // parameter.
            ItemRow row = this.database.I<ItemRow>(str, new SQLiteParameter[] { new SQLiteParameter(VZF.I(63517), id) });
            // A null row means the wrapper found no matching item. The caller gets null, not an
            // empty record.
            if (row != null)
            {
                APF.MediaRecord item = new APF.MediaRecord();
                row.CopyTo(item);
                return item;
            }
            return null;
        }

        /// <summary>
        /// Builds the item select for the OS version, then adds a media_type filter unless category
        /// is exactly LibraryCategories. The VZF.I(63524) suffix is appended only when `on` is
        /// true.
        /// </summary>
        private ICollection<ItemRow> QueryItems(ZALRELIN.Device.MediaCategoryType category)
        {
            // Computed once and used both to choose the select text and to decide whether to
            // append the trailing suffix.
            bool on = TDG.I(this.osVersion, new Version(8, 4));
            StringBuilder builder = new StringBuilder();
            if (this.osVersion.Major >= 8)
            {
                if (on)
                {
                    builder.Append(VZF.I(39601));
                }
                else
                {
                    builder.Append(VZF.I(44243));
                }
            }
            else
            {
                // Equivalent to the ">= 7" test in HB, because this branch only runs for majors
                // below 8.
                if (this.osVersion.Major == 7)
                {
                    if (this.osVersion.Minor < 1)
                    {
                        builder.Append(VZF.I(48903));
                    }
                    else
                    {
                        builder.Append(VZF.I(53885));
                    }
                }
                else
                {
                    builder.Append(VZF.I(58837));
                }
            }
            // With the exact library set no filter is added. The suffix is still appended last
            // when `on` is true.
            if (category == LibraryCategories)
            {
                if (on)
                {
                    builder.Append(VZF.I(63524));
                }
                return this.database.I<ItemRow>(builder.ToString());
            }
            ItemMediaType[] mediaTypes = this.GetMediaTypes(category);
            string str = this.JoinMediaTypes(mediaTypes);
            // The filter goes before the suffix. If the two appends were swapped, the suffix would
            // come before the where clause in the SQL text.
            builder.AppendFormat(VZF.I(63573), str);
            // Applied after the filter for the same reason as the library branch above, so both
            // paths end with the same suffix.
            if (on)
            {
                builder.Append(VZF.I(63524));
            }
            return this.database.I<ItemRow>(builder.ToString());
        }

        /// <summary>
        /// Copies every album row into a TVF.SVF. A row whose copy throws is passed to VPK.I with
        /// its name and left out, while the others are still returned.
        /// </summary>
        public ICollection<TVF.SVF> BB()
        {
            List<TVF.SVF> list = new List<TVF.SVF>();
            List<AlbumRow> list2 = this.database.I<AlbumRow>(VZF.I(63636));
            foreach (AlbumRow album in list2)
            {
                try
                {
                    TVF.SVF item = new TVF.SVF();
                    album.CopyTo(item);
                    list.Add(item);
                }
                catch (Exception exception)
                {
                    // Concatenating album.name works even when it is null, because string
                    // concatenation treats null as empty.
                    VPK.I(album.name + VZF.I(63812), exception);
                }
            }
            return list;
        }

        /// <summary>
        /// Same copy as BB but for artist rows, and without a per-row catch, so an exception in any
        /// row fails the whole call.
        /// </summary>
        public ICollection<TVF.SVF> CB()
        {
            List<TVF.SVF> list = new List<TVF.SVF>();
            List<ArtistRow> list2 = this.database.I<ArtistRow>(VZF.I(63851));
            foreach (ArtistRow artist in list2)
            {
                TVF.SVF item = new TVF.SVF();
                artist.CopyTo(item);
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Copies every container row into a JXF.IXF. A row that throws during CopyTo is passed to
        /// VPK.I with its name and skipped.
        /// </summary>
        public ICollection<JXF.IXF> DB()
        {
            List<JXF.IXF> list = new List<JXF.IXF>();
            List<ContainerRow> list2 = this.database.I<ContainerRow>(VZF.I(64033));
            foreach (ContainerRow container in list2)
            {
                 try
                 {
                    JXF.IXF item = new JXF.IXF();
                    container.CopyTo(item);
                    list.Add(item);
                 }
                 catch (Exception exception)
                 {
                     VPK.I(container.name + VZF.I(65043), exception);
                 }
            }
            return list;
        }

        /// <summary>
        /// Looks up one container by id with the shared parameter name. It returns null, not an
        /// empty object, when no row matches.
        /// </summary>
        public JXF.IXF EB(long id)
        {
            ContainerRow container = this.database.I<ContainerRow>(VZF.I(65088), new SQLiteParameter[] { new SQLiteParameter(VZF.I(63517), id) });
            if (container != null)
            {
                JXF.IXF item = new JXF.IXF();
                container.CopyTo(item);
                return item;
            }
            return null;
        }

        /// <summary>
        /// Returns the item ids of one container. On OS major 10 and above they come back as rows
        /// of longs. Below 10 they are unpacked from a blob, and a result that is null or not a
        /// byte array yields an empty list.
        /// </summary>
        public ICollection<long> FB(long id)
        {
            List<long> list = new List<long>();
            // Reads the version from the device on each call, unlike the other methods, which use
            // the cached osVersion.
            if ((this.device.I.I.Major) >= 10)
            {
                list = this.database.Z<long>(VZF.I(66102), new SQLiteParameter[] { new SQLiteParameter(VZF.I(63517), id) });
            }
            else
            {
                // The "as byte[]" cast turns a DBNull or any non-blob value into null, so such a
                // result gives an empty list instead of an exception.
                byte[] buffer = this.database.I(VZF.I(66225), new SQLiteParameter[] { new SQLiteParameter(VZF.I(63517), id) }) as byte[];
                if (buffer != null)
                {
                    // Each id is 8 bytes. Integer division drops a short tail, so a 20-byte blob
                    // yields 2 ids and its last 4 bytes are ignored.
                    for (int i = 0; i < (buffer.Length / 8); i++)
                    {
                        // BitConverter uses the machine's byte order, so this decoding assumes the
                        // blob was written in the same order.
                        long num2 = BitConverter.ToInt64(buffer, i * 8);
                        list.Add(num2);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Produces a new id from the current maximum in the database. The query is chosen by OS
        /// major version, 8 and above versus below 8.
        /// </summary>
        public long GB()
        {
            string sql;
            if ((this.osVersion.Major) >= 8)
            {
                sql = VZF.I(66451);
            }
            else
            {
                sql = VZF.I(66621);
            }
            object obj2 = this.database.I(sql);
            if ((obj2 != null) && (obj2 != DBNull.Value))
            {
                // The new id is 4 above the current maximum. For example, a maximum of 120 gives
                // 124.
                return (Convert.ToInt64(obj2) + 4L);
            }
            // When the table is empty or the max is NULL, numbering starts at 1.
            return 1L;
        }
        /// <summary>
        /// A small holder of four longs. Its factory fills two of them from separate IVF.api()
        /// calls and sets the other two to -1.
        /// </summary>
        internal class DSF
        {
            public long tp;
            public long Z;
            public long AB;
            public long BB;

            /// <summary>
            /// BB is assigned before Z, so the two IVF.api() calls happen in that order.
            /// </summary>
            public static DSF I()
            {
                DSF dsf = new DSF();
                dsf.BB = IVF.api();
                dsf.tp = -1L;
                dsf.Z = IVF.api();
                dsf.AB = -1L;
                return dsf;
            }
        }

        /// <summary>
        /// One item row. The field names match the column names and aliases in the item selects,
        /// such as artwork_id, sync_id and location_kind. A column that a given select lacks keeps
        /// its default here, for example is_video stays 0 for selects without item.is_video.
        /// </summary>
        private class ItemRow
        {
            public long item_pid;
            public long sync_id;
            public long account_id;
            public long purchase_history_id;
            public ItemMediaType media_type;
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
            public string artwork_id;
            public ItemMediaKind media_kind;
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
            public long is_video;
            /// <summary>
            /// Shared by all rows and built on first use in GetLocationKind, so the dictionary is
            /// created once per process.
            /// </summary>
            private static Dictionary<string, int> locationKinds;

            /// <summary>
            /// Fills a media record from this row: ids and source, numeric fields, string
            /// properties, converted dates, artwork data, then category and media type, and finally
            /// file name, path, extension and MIME type. The last part runs inside its own try, so
            /// a failure there is passed to VPK.Z and the record keeps everything set before it.
            /// </summary>
            public void CopyTo(APF.MediaRecord record)
            {
                record.Id = this.item_pid;
                record.SyncId = this.sync_id;                
                record.AlbumId = this.album_pid;
                record.ArtistId = this.item_artist_pid;
                record.GenreId = this.genre_id;
                record.ArtworkId = this.artwork_id;
                // The source is NRF.Z when the row has a purchase history id or no sync id at all,
                // and NRF.I otherwise. For example, purchase_history_id 0 with sync_id 55 gives
                // NRF.I, and sync_id 0 gives NRF.Z.
                if ((this.purchase_history_id != 0L) || (this.sync_id == 0L))
                {
                    record.Source = NRF.Z;
                }
                else
                {
                    record.Source = NRF.I;
                }
                record.Rating = this.user_rating;
                record.AlbumRating = this.album_user_rating;
                record.Season = this.season_number;
                record.BPM = this.bpm;
                record.Year = this.year;
                // Milliseconds become whole seconds by integer division, so 215999 ms gives 215.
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
                record.properties[RRF.AB] = this.item_artist;
                record.properties[RRF.Z] = this.album;
                record.properties[RRF.NB] = this.album_artist;
                record.properties[RRF.EB] = this.category;
                record.properties[RRF.DB] = this.comment;
                record.properties[RRF.FB] = this.composer;
                record.properties[RRF.HB] = this.description;
                record.properties[RRF.BB] = this.genre;
                record.properties[RRF.GB] = this.grouping;
                record.properties[RRF.CB] = this.location_kind;
                record.properties[RRF.CC] = this.feed_url;
                record.properties[RRF.LB] = this.series_name;
                record.properties[RRF.MB] = this.episode_id;
                // Each stored date is passed to YNK.I as a double, so the meaning of a 0 date
                // depends on YNK.I.
                record.AddedTime =  YNK.I((double)this.date_created);               
                record.ModifiedTime = YNK.I((double)this.date_modified);
                record.ReleasedDate = YNK.I((double)this.date_released);
                record.PurchasedDate = YNK.I((double)this.date_purchased);
                record.PlayedDate = YNK.I((double)this.date_played);
                record.SkippedDate = YNK.I((double)this.date_skipped);
                record.artwork_path = this.artwork_path;
                record.artwork_offset = this.artwork_offset;
                record.artwork_length = this.artwork_length;
                record.artwork_format_id = this.artwork_format_id;
                // A record counts as synced only when file_size is positive. A 0 or negative size
                // gives false.
                record.IsSynced = this.file_size > 0L;
                // This must run before ApplyMediaType, because ApplyMediaKind reads
                // record.is_video to resolve AudioOrVideo.
                record.is_video = !(this.is_video == 0L);
                // ApplyMediaType can only set is_video to true. It never clears the value taken
                // from the column.
                this.ApplyMediaType(record);

                // All path-derived fields come from the location column. In AB a row is only
                // copied when its location is not empty.
                try
                {
                    record.FileName = RPK.I(this.location);
                    record.Path = RPK.AB(this.path, this.location);
                    record.Extension = RPK.DB(this.location).TrimStart(new char[] { '.' });
                    record.MimeType = HQK.Z(record.Extension);
                    // A location_kind from the database takes precedence. Only an empty or null
                    // value is replaced by the guess from the file extension.
                    if (string.IsNullOrEmpty(this.location_kind))
                    {
                        record.properties[RRF.CB] = this.GetLocationKind(record.Extension);
                    }
                }
                catch (Exception e)
                {
                    // Catching here keeps the row usable when the location cannot be parsed. AB
                    // still adds the record, with empty or partial file fields.
                    VPK.Z(VZF.I(66781), e);
                }
            }

            /// <summary>
            /// Works in two passes on media_type: the first sets Category, the second sets
            /// MediaType. A value with no case in the first pass goes to ApplyMediaKind and
            /// returns, so the second pass only runs for named values. For example, MusicExtra
            /// gives Category Music with MediaType Video and is_video true.
            /// </summary>
            private void ApplyMediaType(APF.MediaRecord record)
            {
                // Because the enum is Flags, a combination such as 12 (Music|Audio) has no name
                // and falls to the default.
                switch (this.media_type)
                {
                    case ItemMediaType.Image:
                        record.Category = ZALRELIN.Device.MediaCategoryType.Image;
                        break;
                    case ItemMediaType.Music:
                    case ItemMediaType.MusicExtra:
                        record.Category = ZALRELIN.Device.MediaCategoryType.Music;
                        break;
                    case ItemMediaType.Audio:
                        record.Category = ZALRELIN.Device.MediaCategoryType.Audio;
                        break;
                    case ItemMediaType.Video:
                        record.Category = ZALRELIN.Device.MediaCategoryType.Video;
                        record.is_video = true;
                        break;
                    case ItemMediaType.VideoMixed:
                        record.Category = ZALRELIN.Device.MediaCategoryType.Video;
                        record.is_video = true;
                        break;
                    case ItemMediaType.Contacts:
                    case ItemMediaType.ContactsMixed:
                        record.Category = ZALRELIN.Device.MediaCategoryType.Contacts;
                        break;
                    case ItemMediaType.Calender:
                        record.Category = ZALRELIN.Device.MediaCategoryType.Calender;
                        break;
                    case ItemMediaType.ITunesU:
                        record.Category = ZALRELIN.Device.MediaCategoryType.ITunesU;
                        break;
                    case ItemMediaType.ITunesUVideo:
                        record.Category = ZALRELIN.Device.MediaCategoryType.ITunesU;
                        break;
                    case ItemMediaType.ITunesUMixed:
                        record.Category = ZALRELIN.Device.MediaCategoryType.ITunesU;
                        break;
                    case ItemMediaType.Tvshow:
                        record.Category = ZALRELIN.Device.MediaCategoryType.Tvshow;
                        record.is_video = true;
                        break;
                    default:
                        this.ApplyMediaKind(record);
                        return;
                }
                // Every value handled by the first switch has a case here. Image, Music, Audio and
                // ITunesU are marked Audio and all the others Video.
                switch (this.media_type)
                {
                    case ItemMediaType.Music:
                    case ItemMediaType.Audio:
                    case ItemMediaType.ITunesU:
                    case ItemMediaType.Image:
                        record.MediaType = ZALRELIN.Device.MediaType.Audio;
                        break;
                    case ItemMediaType.Video:
                    case ItemMediaType.VideoMixed:
                    case ItemMediaType.MusicExtra:
                    case ItemMediaType.Calender:
                    case ItemMediaType.Contacts:
                    case ItemMediaType.ContactsMixed:
                    case ItemMediaType.ITunesUVideo:
                    case ItemMediaType.ITunesUMixed:
                    case ItemMediaType.Tvshow:
                        record.MediaType = ZALRELIN.Device.MediaType.Video;
                        record.is_video = true;
                        break;
                }
            }
            /// <summary>
            /// Fallback that derives Category and MediaType from media_kind. Kinds not listed, such
            /// as ToneKind, RemoteKind, CloudKind or OtherKind, return early, so the record keeps
            /// whatever Category and MediaType it already had.
            /// </summary>
            private void ApplyMediaKind(APF.MediaRecord record)
            {
                ZALRELIN.Device.MediaCategoryType mediaCategory;
                switch (this.media_kind)
                {
                    case ItemMediaKind.None:
                    case ItemMediaKind.Song:
                        mediaCategory = ZALRELIN.Device.MediaCategoryType.Audio;
                        break;
                    case ItemMediaKind.Movie:
                        mediaCategory = ZALRELIN.Device.MediaCategoryType.Video;
                        break;
                    case ItemMediaKind.AudioOrVideo:

                        // AudioOrVideo relies on is_video from the row, so the same kind value
                        // gives Video for a row with is_video 1 and Audio for 0.
                        mediaCategory = record.is_video ? ZALRELIN.Device.MediaCategoryType.Video : ZALRELIN.Device.MediaCategoryType.Audio;
                        break;
                    case ItemMediaKind.MusicKind:
                    case ItemMediaKind.MusicKindExtended:
                    case ItemMediaKind.MusicKindFull:
                    case ItemMediaKind.MusicKindAlt:
                    case ItemMediaKind.MusicKindAltExtended:
                    case ItemMediaKind.MusicKindAltFull:
                        mediaCategory = ZALRELIN.Device.MediaCategoryType.Music;
                        break;
                    case ItemMediaKind.ImageKind:
                    case ItemMediaKind.ImageKindExtended:
                        mediaCategory = ZALRELIN.Device.MediaCategoryType.Image;
                        break;
                    case ItemMediaKind.ITunesUKind:
                    case ItemMediaKind.ITunesUKindExtended:
                    case ItemMediaKind.ITunesUKindAlt:
                    case ItemMediaKind.ITunesUKindAltPartial:
                    case ItemMediaKind.ITunesUKindAltExtended:
                        mediaCategory = ZALRELIN.Device.MediaCategoryType.ITunesU;
                        break;
                    case ItemMediaKind.ContactsKindPartial:
                    case ItemMediaKind.ContactsKindExtended:
                    case ItemMediaKind.ContactsKindFull:
                        mediaCategory = ZALRELIN.Device.MediaCategoryType.Contacts;
                        break;
                    case ItemMediaKind.CalenderKind:
                    case ItemMediaKind.CalenderKindExtended:
                        mediaCategory = ZALRELIN.Device.MediaCategoryType.Calender;
                        break;
                    case ItemMediaKind.TvshowKind:
                    case ItemMediaKind.TvshowKindExtended:
                        mediaCategory = ZALRELIN.Device.MediaCategoryType.Tvshow;
                        break;
                    // Returning here also skips the MediaType switch, so an unlisted kind changes
                    // neither field.
                    default:
                        return;
                }
                // Every kind that reaches this line has a case in the switch below, so Category
                // and MediaType are always set together here. Unlike ApplyMediaType, this path
                // never sets is_video.
                record.Category = mediaCategory;
                // For example, MusicKindExtended (6) gives Category Music with MediaType Video,
                // while MusicKind (4) gives Music with Audio.
                switch (this.media_kind)
                {
                    case ItemMediaKind.AudioOrVideo:
                        record.MediaType = record.is_video ? ZALRELIN.Device.MediaType.Video : ZALRELIN.Device.MediaType.Audio;
                        break;
                    case ItemMediaKind.None:
                    case ItemMediaKind.Song:
                    case ItemMediaKind.MusicKind:
                    case ItemMediaKind.ImageKind:
                    case ItemMediaKind.ImageKindExtended:
                    case ItemMediaKind.ITunesUKindAlt:
                    case ItemMediaKind.ITunesUKind:
                        record.MediaType = ZALRELIN.Device.MediaType.Audio;
                        break;
                    case ItemMediaKind.Movie:
                    case ItemMediaKind.MusicKindExtended:
                    case ItemMediaKind.MusicKindFull:
                    case ItemMediaKind.ContactsKindPartial:
                    case ItemMediaKind.ContactsKindExtended:
                    case ItemMediaKind.ContactsKindFull:
                    case ItemMediaKind.ITunesUKindAltPartial:
                    case ItemMediaKind.ITunesUKindAltExtended:
                    case ItemMediaKind.CalenderKind:
                    case ItemMediaKind.CalenderKindExtended:
                    case ItemMediaKind.TvshowKind:
                    case ItemMediaKind.TvshowKindExtended:
                    case ItemMediaKind.MusicKindAlt:
                    case ItemMediaKind.MusicKindAltExtended:
                    case ItemMediaKind.ITunesUKindExtended:
                    case ItemMediaKind.MusicKindAltFull:
                        record.MediaType = ZALRELIN.Device.MediaType.Video;
                        break;
                }
            }

            /// <summary>
            /// Maps a file extension to a location-kind string. The extension is lower-cased,
            /// looked up in a 12-entry table to get a group number 0 to 6, and the group selects
            /// the returned string. An unknown extension returns the same string as group 1.
            /// </summary>
            private string GetLocationKind(string extension)
            {
                string str;
                // ToLower uses the current culture. A null extension throws here, and CopyTo's
                // catch handles it.
                if (((str = extension.ToLower()) != null))
                {
                    
                    // The table is built on first use and then reused. The default comparer
                    // matches keys exactly against the lower-cased text.
                    if (locationKinds == null)
                    {
                        locationKinds = new Dictionary<string, int>(12)
                       {
                           {VZF.I(35002),0},
                           {VZF.I(35016),0},
                           {VZF.I(35030),0},
                           {VZF.I(35009),0},
                           {VZF.I(33431),1},
                           {VZF.I(35044),1},
                           {VZF.I(35037),2},
                           {VZF.I(35072),2},
                           {VZF.I(35051),3},
                           {VZF.I(35065),4},
                           {VZF.I(35023),5},
                           {VZF.I(35058),6}
                       };
                    }


                    int num;

                    // Several extensions share a group. For example, four keys map to 0 and return
                    // the same string.
                    if (locationKinds.TryGetValue(str, out num))
                    {
                        switch (num)
                        {
                            case 0:
                                {
                                    return VZF.I(34435);
                                }
                            case 1:
                                {
                                    return VZF.I(34460);
                                }
                            case 2:
                                {
                                    return VZF.I(34481);
                                }
                            case 3:
                                {
                                    return VZF.I(66826);
                                }
                            case 4:
                                {
                                    return VZF.I(34538);
                                }
                            case 5:
                                {
                                    return VZF.I(66845);
                                }
                            case 6:
                                {
                                    return VZF.I(66876);
                                }
                        }
                    }
                    
                }
                // The fallback uses the same VZF index as case 1, so an unmatched extension and a
                // group-1 extension get the same result.
                return VZF.I(34460);
            }
        }

        /// <summary>
        /// One container row. The field names match the columns of the container selects.
        /// </summary>
        private class ContainerRow
        {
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
            public ZPF distinguished_kind;
            public long store_cloud_id;

            /// <summary>
            /// Copies the container's ids, dates, text and order settings, and packs its boolean
            /// columns into one MCI flag set. The field aex is chosen by smart_is_dynamic alone.
            /// </summary>
            public void CopyTo(JXF.IXF playlist)
            {
                playlist.I = this.container_pid;
                playlist.Z = this.parent_pid;
                playlist.aez = YNK.I((double)this.date_created);
                playlist.afa = YNK.I((double)this.date_modified);
                playlist.afd = this.description;
                playlist.aeu = this.name;
                // BYH.I when dynamic, BYH.Z otherwise. No other column affects this field.
                if (this.smart_is_dynamic)
                {
                    playlist.aex = BYH.I;
                }
                else
                {
                    playlist.aex = BYH.Z;
                }
                // Starts from no flags and ORs one in per true column. For example, a hidden row
                // with distinguished_kind ZPF.I that has been shuffled ends up with AB|Z|CB.
                MCI mci = 0;
                if (this.smart_is_folder)
                {
                    mci |= MCI.I;
                }
                // MCI.AB needs both conditions. A hidden row of any other distinguished kind gets
                // only MCI.Z from the check below.
                if ((this.distinguished_kind == ZPF.I) && this.is_hidden)
                {
                    mci |= MCI.AB;
                }
                if (this.smart_is_genius)
                {
                    mci |= MCI.BB;
                }
                // MCI.Z depends on is_hidden alone, so it is set whether or not AB was added
                // above.
                if (this.is_hidden)
                {
                    mci |= MCI.Z;
                }
                if (this.has_been_shuffled)
                {
                    mci |= MCI.CB;
                }
                if (this.is_reversed)
                {
                    mci |= MCI.EB;
                }
                if (this.shuffle_items)
                {
                    mci |= MCI.DB;
                }
                playlist.aey = mci;
                playlist.afb = this.play_order;
                playlist.aev = this.smart_criteria;
                playlist.afe = this.album_field_order;
                playlist.afc = this.distinguished_kind;
                playlist.AB = this.store_cloud_id;
            }
        }

        /// <summary>
        /// Field names match the aliases id, name and feedurl in the album select, so the select
        /// has to keep those aliases.
        /// </summary>
        private class AlbumRow
        {
            public long id;
            public string name;
            public string feedurl;

            public void CopyTo(TVF.SVF album)
            {
                album.I = this.id;
                album.zn = this.name;
                album.Z = this.feedurl;
            }
        }

        /// <summary>
        /// Only id and name are copied. The Z field of the target is left as it was.
        /// </summary>
        private class ArtistRow
        {
            public long id;
            public string name;

            public void CopyTo(TVF.SVF artist)
            {
                artist.I = this.id;
                artist.zn = this.name;
            }
        }

        /// <summary>
        /// Snapshot of all records from one AB call, indexed for lookup by id. Later edits to the
        /// database are not seen by the record list, while AB and BB still query the library live.
        /// </summary>
        private class MediaCache : YPF
        {
            private XPF library;
            private ICollection<APF.MediaRecord> records;
            /// <summary>
            /// Maps both sync ids and item ids to records. If two records share a key, the one read
            /// later wins.
            /// </summary>
            private Dictionary<long, APF.MediaRecord> recordsById = new Dictionary<long, APF.MediaRecord>();

            /// <summary>
            /// Requests every library category plus Ebook and Audiobook. The combined value is not
            /// equal to LibraryCategories, but AB treats it by overlap, so all three sources are
            /// loaded.
            /// </summary>
            public MediaCache(XPF library)
            {
                this.library = library;
                this.records = library.AB(LibraryCategories | ZALRELIN.Device.MediaCategoryType.Ebook | ZALRELIN.Device.MediaCategoryType.Audiobook);
                foreach (APF.MediaRecord record in this.records)
                {
                    long syncId = record.SyncId;
                    if (syncId != 0L)
                    {
                        // The indexer overwrites an earlier entry instead of throwing on a
                        // duplicate key.
                        this.recordsById[syncId] = record;
                    }
                    long id = record.Id;
                    // The item id is added as a second key only when it differs from the sync id.
                    // For example, Id 7 with SyncId 9000 gives keys 9000 and 7. Ids of 0 are never
                    // indexed.
                    if ((id != 0L) && (id != syncId))
                    {
                        this.recordsById[id] = record;
                    }
                }
            }

            /// <summary>
            /// Returns null when neither key matches, because TryGetValue leaves the out value at
            /// its default.
            /// </summary>
            public APF.MediaRecord I(long id)
            {
                APF.MediaRecord record;
                this.recordsById.TryGetValue(id, out record);
                return record;
            }

            /// <summary>
            /// Returns cached records whose Category bits all lie within the requested flags. For
            /// example, a request for Music|Video keeps a Music record and drops an Audio one. A
            /// record whose Category is 0 passes any request.
            /// </summary>
            public ICollection<APF.MediaRecord> Z(ZALRELIN.Device.MediaCategoryType category)
            {
                // The exact library set returns the whole cached collection, which also includes
                // Ebook and Audiobook records. The same collection object is returned, not a copy.
                if (category == LibraryCategories)
                {
                    return this.records;
                }
                List<APF.MediaRecord> list = new List<APF.MediaRecord>();
                foreach (APF.MediaRecord record in this.records)
                {
                    ZALRELIN.Device.MediaCategoryType recordCategory = record.Category;
                    // This is a subset test, not an overlap test. A record with two category bits
                    // is kept only when both are requested.
                    if ((recordCategory & category) == recordCategory)
                    {
                        list.Add(record);
                    }
                }
                return list;
            }

            /// <summary>
            /// Not cached: each call asks the library again for its container list.
            /// </summary>
            public ICollection<JXF.IXF> AB()
            {
                return this.library.DB();
            }

            /// <summary>
            /// Also passed straight through, so container membership reflects the database at call
            /// time.
            /// </summary>
            public ICollection<long> BB(long id)
            {
                return this.library.FB(id);
            }
        }

        /// <summary>
        /// Values stored in item.media_type. Some named values are unions of others, and
        /// ApplyMediaType handles only the named values.
        /// </summary>
        [Flags]
        private enum ItemMediaType
        {
            None = 0,
            Image = 2,
            Music = 4,
            Audio = 8,
            ITunesU = 32,
            MusicExtra = 256,
            Calender = 512,
            Contacts = 1024,
            /// <summary>
            /// 1032 is Contacts (1024) plus Audio (8).
            /// </summary>
            ContactsMixed = 1032,
            Video = 2048,
            /// <summary>
            /// 2056 is Video (2048) plus Audio (8). 6144 below is ITunesUVideo (4096) plus Video
            /// (2048).
            /// </summary>
            VideoMixed = 2056,
            ITunesUVideo = 4096,
            ITunesUMixed = 6144,
            Tvshow = 8192
        }

        /// <summary>
        /// Values stored in media_kind. ApplyMediaKind maps them to categories and leaves Tone,
        /// Remote, Cloud and Other kinds unmapped.
        /// </summary>
        private enum ItemMediaKind
        {
            None = 0,
            Song = 1,
            Movie = 2,
            AudioOrVideo = 3,
            MusicKindFull = 12,
            MusicKind = 4,
            MusicKindExtended = 6,
            ImageKind = 8,
            ImageKindExtended = 10,
            ITunesUKind = 0x200000,
            ITunesUKindAlt = 0x202000,
            ITunesUKindExtended = 0x200002,
            ITunesUKindAltExtended = 0x202002,
            ITunesUKindAltPartial = 0x202001,
            ContactsKindPartial = 0x21,
            ContactsKindExtended = 0x22,
            ContactsKindFull = 0x23,
            CalenderKind = 0x40,
            CalenderKindExtended = 0x42,
            ToneKind = 0x100000,
            TvshowKind = 0x400,
            TvshowKindExtended = 0x402,
            MusicKindAlt = 0x2004,
            MusicKindAltExtended = 0x2006,
            MusicKindAltFull = 0x200C,
            RemoteKind = 0x400000,
            CloudKind = 0x800000,
            OtherKind = 0x4000,
            ToneKindPartial = 0x100001
        }
    }
}

/*
 * Reads the media library SQLite database of a device and turns its rows into MediaRecord,
 * playlist (BMV) and album or artist (AIV) objects. The device version, taken from the connection,
 * decides which of several item queries runs. Private row classes mirror the selected columns and
 * copy them into those objects, deriving source, category, media type and file details on the way.
 * Counts and item lists are narrowed by turning a MediaCategoryType flag set into media_type
 * integers inside an SQL in clause. ItemsProcessor, returned by SL, loads every item once through
 * DL and indexes it by sync id and pid, while its playlist calls go back to this class. The EKQ
 * database object is created in the constructor and passed to database.I() by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Device;
using NVV;
using TIV;
using VMV;

namespace A
{
    /// <summary>
    /// 用于通过iTunes生成的媒体库数据库获取媒体数据。
    /// </summary>
    internal class GSV : OOV, IDisposable
    {
        /// <summary>
        /// Kept so that VL can read the device version again at call time; the constructor also
        /// copies that version into deviceVersion.
        /// </summary>
        private JVL connection;
        private const string CountAllItemsSql = "select count(*) as count from item";
        /// <summary>
        /// The {0} slot receives the comma-separated integers built by JoinMediaTypes, e.g.
        /// "8,2048,2056" for Audio plus Video.
        /// </summary>
        private const string CountItemsByTypeSql = "select count(*) as count from item where media_type in ({0})";
        /// <summary>
        /// Appended directly after an item query, so it starts with a space, and the item queries
        /// here carry no where clause of their own; QueryItems may append the group by after it.
        /// </summary>
        private const string MediaTypeFilterSql = " where item.media_type in ({0})";
        private const string ItemByPidFilterSql = " where item.item_pid = @id";
        private const string ItemByPidOrSyncIdFilterSql = " where item.item_pid = @id or item_store.sync_id=@id";
        /// <summary>
        /// Works like ItemByPidOrSyncIdFilterSql but on sync_id alone, so it also depends on
        /// item_store being joined.
        /// </summary>
        private const string ItemBySyncIdFilterSql = " where item_store.sync_id = @id ";
        #region Playlist
        private const string AllPlaylistsSql =
            // All Playlist
            "select container.container_pid, container.parent_pid, container.date_created, container.description, container.name, container.smart_is_folder, container.smart_is_dynamic, container.smart_is_genius, container.is_hidden, container.date_modified, container.has_been_shuffled, container.is_reversed , container.play_order, container.shuffle_items, container.smart_criteria, container.album_field_order, container.distinguished_kind, container.store_cloud_id from container ";
        /// <summary>
        /// Same column list as PlaylistByIdSql, matching PlaylistRow's field names, with rows
        /// ordered by container.name_order ascending instead of by the name column.
        /// </summary>
        private const string AllPlaylistsByNameSql =
            // All Playlist
            "select container.container_pid, container.parent_pid, container.date_created, container.description, container.name, container.smart_is_folder, container.smart_is_dynamic, container.smart_is_genius, container.is_hidden, container.date_modified, container.has_been_shuffled, container.is_reversed , container.play_order, container.shuffle_items, container.smart_criteria, container.album_field_order, container.distinguished_kind, container.store_cloud_id from container  order by container.name_order ASC";
        private const string PlaylistByIdSql =
            // by pid
            "select container.container_pid, container.parent_pid, container.date_created, container.description, container.name, container.smart_is_folder, container.smart_is_dynamic, container.smart_is_genius, container.is_hidden, container.date_modified, container.has_been_shuffled, container.is_reversed , container.play_order, container.shuffle_items, container.smart_criteria, container.album_field_order, container.distinguished_kind, container.store_cloud_id from container  where container.container_pid = @id";
        /// <summary>
        /// One row per playlist entry; VL uses it for devices whose major version is 10 or higher.
        /// </summary>
        private const string PlaylistItemsSql =
            // playlistsongs
            "select item_pid from container_item where container_pid = @id";
        /// <summary>
        /// Returns a single blob column, aliased itemsdata, that VL splits into 8-byte item pids on
        /// devices below major version 10.
        /// </summary>
        private const string LegacyPlaylistItemsSql =
            "select container_items.item_pid_data as itemsdata from container_items where container_items.container_pid = @id";
        #endregion

        private const string ItemExtraCountSql =
            "select count(*) from item_extra where item_pid = @pid";
        #region Album
        /// <summary>
        /// The aliases id, name and feedurl are the same as AlbumRow's field names.
        /// </summary>
        private const string AlbumsSql =
            // 专辑
            "select album.album_pid as id, album.album as name, album.feed_url as feedurl from album";
        #endregion
        #region Artist
        /// <summary>
        /// The aliases id and name are the same as ArtistRow's field names.
        /// </summary>
        private const string ArtistsSql =
            // 艺术家
            "select item_artist.item_artist_pid as id, item_artist.item_artist as name from item_artist";
        #endregion
        /// <summary>
        /// The aliases rename the sub_rect columns to width, height, x and y; the trailing space
        /// lets a where clause be appended.
        /// </summary>
        private const string ArtworkInfoSql =
            "select cache_id as id,format_id as format_id,offset as offset,length as length,extra_length as extra_length, sub_rect_width as width,sub_rect_height as height,sub_rect_origin_x as x, sub_rect_origin_y as y from artwork_info ";

        private const string ArtworkInfoByIdSql =
            "select cache_id as id,format_id as format_id,offset as offset,length as length,extra_length as extra_length, sub_rect_width as width,sub_rect_height as height,sub_rect_origin_x as x, sub_rect_origin_y as y from artwork_info  where cache_id = @id and format_id = @formatid";
        /// <summary>
        /// Used by OL below major version 8. length(cache_id) &lt; 10 keeps only values whose text
        /// form is shorter than ten characters, and abs makes negatives positive before max, so ids
        /// 7, -120 and 1234567890 give 120.
        /// </summary>
        private const string MaxArtworkCacheIdSql =
            // 新方式下获取可用的封面id
            "select max(abs(cache_id)) as [id] from artwork_info where length(cache_id) < 10";
        /// <summary>
        /// Same filtering as MaxArtworkCacheIdSql but over artwork.artwork_token; OL uses it from
        /// major version 8 on.
        /// </summary>
        private const string MaxArtworkTokenSql =
            // 获取可以设置的最大artwork_token数
            "select max(abs(artwork_token)) as [id] from artwork where length(artwork_token) < 10";
        private const string ItemArtworkSql =
            // 获取artwork_cache_id
            "select artwork.artwork_token as id, artwork.relative_path as path from artwork left join item_artwork on artwork.artwork_token = item_artwork.best_artwork_token where item_artwork.item_pid = @id";

        public GSV(JVL connection, string path)
        {
            this.connection = connection;
            deviceVersion = connection.I.I;
            databasePath = path;
            database = new EKQ(path);
        }

        ~GSV()
        {
            // Passes false so that nothing managed is touched from the finalizer; XL does work
            // only when disposing is true.
            XL(false);
        }

        public void Dispose()
        {
            XL(true);
            // Cleanup has already run through XL(true), so the finalizer is no longer needed for
            // this instance.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path calls database.I(); the field is not cleared afterwards, so a
        /// second Dispose calls it again.
        /// </summary>
        protected virtual void XL(bool disposing)
        {
            if (disposing && database != null)
            {
                database.I();
            }
        }

        public bool I
        {
            // Checked on every read, so the result follows the file appearing or disappearing
            // after construction.
            get { return File.Exists(databasePath); }
        }

        /// <summary>
        /// Maps a MediaCategoryType flag set to the media_type values stored in the item table.
        /// Each flag is tested on its own and adds its values in a fixed order, e.g. Audio|Podcast
        /// gives Music, Podcast, VideoPodcast. A set containing none of these flags yields an empty
        /// array.
        /// </summary>
        private ItemMediaType[] GetItemMediaTypes(MediaCategoryType category)
        {
            List<ItemMediaType> types = new List<ItemMediaType>();
            if ((category & MediaCategoryType.Audio) == MediaCategoryType.Audio)
            {
                types.Add(ItemMediaType.Music);
            }
            if ((category & MediaCategoryType.Video) == MediaCategoryType.Video)
            {
                types.Add(ItemMediaType.Video);
                types.Add(ItemMediaType.VideoMixed);
            }
            if ((category & MediaCategoryType.Audiobook) == MediaCategoryType.Audiobook)
            {
                types.Add(ItemMediaType.Audiobook);
            }
            if ((category & MediaCategoryType.MusicVideo) == MediaCategoryType.MusicVideo)
            {
                types.Add(ItemMediaType.MusicVideo);
                types.Add(ItemMediaType.MusicVideoMixed);
            }
            if ((category & MediaCategoryType.TVShow) == MediaCategoryType.TVShow)
            {
                types.Add(ItemMediaType.TVShow);
            }
            if ((category & MediaCategoryType.ITunesU) == MediaCategoryType.ITunesU)
            {
                types.Add(ItemMediaType.ITunesU);
            }
            // Movie also brings in AudioClip, so counts and lists for Movie include those items.
            if ((category & MediaCategoryType.Movie) == MediaCategoryType.Movie)
            {
                types.Add(ItemMediaType.AudioClip);
                types.Add(ItemMediaType.Movie);
                types.Add(ItemMediaType.MovieMixed);
            }
            if ((category & MediaCategoryType.Podcast) == MediaCategoryType.Podcast)
            {
                types.Add(ItemMediaType.Podcast);
                types.Add(ItemMediaType.VideoPodcast);
            }
            return types.ToArray();
        }

        /// <summary>
        /// Writes each enum value as its decimal integer, joined by commas: [Music, Video,
        /// VideoMixed] gives "8,2048,2056", and an empty array gives an empty string.
        /// </summary>
        private string JoinMediaTypes(ItemMediaType[] types)
        {
            List<int> values = new List<int>();
            for (int i = 0; i < types.Length; i++)
            {
                ItemMediaType type = types[i];
                values.Add((int)type);
            }
            return string.Join(",", values);
        }
        /// <summary> 查询指定类型媒体文件数量 </summary>
        /// <param name="category">媒体文件类型</param>
        /// <returns>指定类型媒体文件数量</returns>
        public int Z(MediaCategoryType category)
        {
            // All skips the media_type filter entirely. Any other set goes through
            // GetItemMediaTypes and JoinMediaTypes, e.g. Video becomes "... where media_type in
            // (2048,2056)".
            if (category == MediaCategoryType.All)
            {
                return database.Z(CountAllItemsSql);
            }
            ItemMediaType[] types = GetItemMediaTypes(category);
            string typeList = JoinMediaTypes(types);
            return database.Z(string.Format(CountItemsByTypeSql, typeList));
        }
        /// <summary> 按照指定类型查询媒体文件列表 </summary>
        /// <param name="category">媒体文件类型</param>
        /// <returns>媒体文件列表</returns>
        public ICollection<MediaRecord> DL(MediaCategoryType category)
        {
            // Rows come from QueryItems for the device version; each row is converted inside its
            // own try, so one bad row is reported and skipped without losing the rest.
            List<MediaRecord> records = new List<MediaRecord>();
            ICollection<MediaItemRow> rows = QueryItems(category);
            foreach (MediaItemRow row in rows)
            {
                try
                {
                    // From major version 7 on, rows whose base_location_id is 200 or lower are
                    // left out; earlier versions keep them. PL applies no such check.
                    if (row.base_location_id <= 200 && deviceVersion.Major >= 7)
                    {
                        continue;
                    }
                    // Rows with a null or empty location are dropped on every version.
                    if (!string.IsNullOrEmpty(row.location))
                    {
                        MediaRecord record = new MediaRecord();
                        row.CopyTo(record);
                        records.Add(record);
                    }
                }
                catch (Exception ex)
                {
                    // The row's title and media_type go to JKN.I together with the exception, and
                    // the loop continues with the next row.
                    JKN.I(string.Format("Error while trying to parse media file {0},File type {1}", row.title, row.media_type), ex);
                }
            }
            return records;
        }
        /// <summary> 获取ItemsProcessor </summary>
        /// <returns>新建的ItemsProcessor对象</returns>
        public POV SL()
        {
            // The new ItemsProcessor runs the full item query in its constructor, so each call to
            // SL queries the whole library again.
            return new ItemsProcessor(this);
        }

        /// <summary> 按照pid码查询媒体文件 </summary>
        /// <param name="id">iOS设备媒体库文件数据库pid码</param>
        /// <returns>媒体文件类</returns>
        public MediaRecord PL(long id)
        {
            // Chooses the item query as QueryItems does: major 8 and up uses ItemsIos84Sql when
            // TYV.I holds for 8.4 and ItemsIos8Sql otherwise; major 7 uses ItemsIos70Sql for minor
            // 0 and ItemsIos71Sql for higher minors; anything older uses ItemsLegacySql. For
            // example 7.1 gives ItemsIos71Sql and 6.1 gives ItemsLegacySql.
            string sql;
            if (deviceVersion.Major >= 8)
            {
                if (TYV.I(deviceVersion, new Version(8, 4)))
                {
                    sql = ItemsIos84Sql;
                }
                else
                {
                    sql = ItemsIos8Sql;
                }
            }
            else if (deviceVersion.Major >= 7)
            {
                if (deviceVersion.Minor < 1)
                {
                    sql = ItemsIos70Sql;
                }
                else
                {
                    sql = ItemsIos71Sql;
                }
            }
            else
            {
                sql = ItemsLegacySql;
            }
            // In the TYV.I branch @id may match either the pid or the sync id; otherwise only
            // item.item_pid is compared.
            if (TYV.I(deviceVersion, new Version(8, 4)))
            {
                sql += ItemByPidOrSyncIdFilterSql;
            }
            else
            {
                sql += ItemByPidFilterSql;
            }
            // Unlike DL, neither the location check nor the base_location_id check is applied;
            // whatever row comes back is converted, and null is returned when there is none.
            MediaItemRow row = database.I<MediaItemRow>(sql, new SQLiteParameter("@id", id));
            if (row != null)
            {
                MediaRecord record = new MediaRecord();
                row.CopyTo(record);
                return record;
            }
            return null;
        }

        /// <summary>
        /// Same version choice as PL. The rows come back unfiltered by location or base location;
        /// DL applies those checks afterwards.
        /// </summary>
        private ICollection<MediaItemRow> QueryItems(MediaCategoryType category)
        {
            string sql;
            if (deviceVersion.Major >= 8)
            {
                if (TYV.I(deviceVersion, new Version(8, 4)))
                {
                    sql = ItemsIos84Sql;
                }
                else
                {
                    sql = ItemsIos8Sql;
                }
            }
            else if (deviceVersion.Major == 7)
            {
                if (deviceVersion.Minor < 1)
                {
                    sql = ItemsIos70Sql;
                }
                else
                {
                    sql = ItemsIos71Sql;
                }
            }
            else
            {
                sql = ItemsLegacySql;
            }
            if (category == MediaCategoryType.All)
            {
                // On 8.4 and later the item query joins artwork_token per item, which can produce
                // several rows for one item. Grouping by item_pid keeps one row per item. The
                // filtered path below appends the same grouping after its where clause.
                if (TYV.I(deviceVersion, new Version(8, 4)))
                {
                    sql += GroupByItemPidSql;
                }
                return database.I<MediaItemRow>(sql);
            }
            ItemMediaType[] types = GetItemMediaTypes(category);
            string typeList = JoinMediaTypes(types);
            // The where clause is added before any group by, which SQL requires.
            sql += string.Format(MediaTypeFilterSql, typeList);
            if (TYV.I(deviceVersion, new Version(8, 4)))
            {
                sql += GroupByItemPidSql;
            }
            return database.I<MediaItemRow>(sql);
        }
        /// <summary> 获取所有专辑实例 </summary>
        /// <returns>专辑实例列表</returns>
        public ICollection<AIV> LL()
        {
            // Each album row is copied on its own; a row whose copy throws is reported through
            // JKN.I with its name and left out.
            List<AIV> albums = new List<AIV>();
            List<AlbumRow> rows = database.I<AlbumRow>(AlbumsSql);
            foreach (AlbumRow row in rows)
            {
                try
                {
                    AIV album = new AIV();
                    row.CopyTo(album);
                    albums.Add(album);
                }
                catch (Exception ex)
                {
                    JKN.I(row.name + "Processing Data Exception in", ex);
                }
            }
            return albums;
        }
        /// <summary> 获取所有艺术家实例 </summary>
        /// <returns>艺术家实例列表</returns>
        public ICollection<AIV> WL()
        {
            // Unlike LL, there is no per-row catch, so an exception while copying ends the whole
            // call.
            List<AIV> artists = new List<AIV>();
            List<ArtistRow> rows = database.I<ArtistRow>(ArtistsSql);
            foreach (ArtistRow row in rows)
            {
                AIV artist = new AIV();
                row.CopyTo(artist);
                artists.Add(artist);
            }
            return artists;
        }
        /// <summary> 获取所有播放列表 </summary>
        /// <returns>播放列表</returns>
        public ICollection<BMV> QL()
        {
            // Playlists come back ordered by name_order; a row that fails to copy is reported with
            // its name and left out, the rest are still returned.
            List<BMV> playlists = new List<BMV>();
            List<PlaylistRow> rows = database.I<PlaylistRow>(AllPlaylistsByNameSql);
            foreach (PlaylistRow row in rows)
            {
                try
                {
                    BMV playlist = new BMV();
                    row.CopyTo(playlist);
                    playlists.Add(playlist);
                }
                catch (Exception ex)
                {
                    JKN.I(row.name + " playlist processing exception", ex);
                }
            }
            return playlists;
        }
        /// <summary> 按照pid码查询播放列表 </summary>
        /// <param name="id">播放列表pid码</param>
        /// <returns>播放列表</returns>
        public BMV BL(long id)
        {
            // Returns null when no container has that pid.
            PlaylistRow row = database.I<PlaylistRow>(PlaylistByIdSql, new SQLiteParameter("@id", id));
            if (row != null)
            {
                BMV playlist = new BMV();
                row.CopyTo(playlist);
                return playlist;
            }
            return null;
        }
        /// <summary> 获取播放列表中的媒体文件pid码 </summary>
        /// <param name="id">播放列表pid码</param>
        /// <returns>媒体文件pid码列表</returns>
        public ICollection<long> VL(long id)
        {
            // Major version 10 and up reads one row per entry from container_item. Earlier
            // versions keep all pids of a playlist in one blob, read here as consecutive 8-byte
            // integers in the machine's byte order through BitConverter: a 24-byte blob gives
            // three pids at offsets 0, 8 and 16, and bytes past the last full 8 are ignored, so 20
            // bytes give two.
            List<long> itemIds = new List<long>();
            if (connection.I.I.Major >= 10)
            {
                itemIds = database.Z<long>(PlaylistItemsSql, new SQLiteParameter("@id", id));
            }
            else
            {
                byte[] data = database.I(LegacyPlaylistItemsSql, new SQLiteParameter("@id", id)) as byte[];
                // A missing row or a value that is not a byte array leaves the list empty.
                if (data != null)
                {
                    for (int i = 0; i < data.Length / 8; i++)
                    {
                        long itemId = BitConverter.ToInt64(data, i * 8);
                        itemIds.Add(itemId);
                    }
                }
            }
            return itemIds;
        }
        /// <summary> 获取下一个可用的封面id </summary>
        /// <returns>封面id</returns>
        public long OL()
        {
            // From major version 8 the highest artwork_token is used, before that the highest
            // artwork_info cache_id. The next id is that maximum plus 4, e.g. a maximum of 120
            // gives 124; when the value comes back null or DBNull, 1 is returned.
            string sql;
            if (deviceVersion.Major >= 8)
            {
                sql = MaxArtworkTokenSql;
            }
            else
            {
                sql = MaxArtworkCacheIdSql;
            }
            object value = database.I(sql);
            if (value != null && !(value is DBNull))
            {
                return Convert.ToInt64(value) + 4L;
            }
            return 1L;
        }

        /// <summary>
        /// MSV.I builds an instance with LL and Z each taken from its own VIV.adk() call and mj and
        /// DL set to -1; the parameterless constructor leaves all four at 0.
        /// </summary>
        internal class MSV
        {
            public long mj;
            public long Z;
            public long DL;
            public long LL;

            public MSV()
            {
            }

            public static MSV I()
            {
                MSV result = new MSV();
                result.LL = VIV.adk();
                result.mj = -1L;
                result.Z = VIV.adk();
                result.DL = -1L;
                return result;
            }
        }

        /// <summary>
        /// Holds one row of any of the item queries; field names match the selected column names
        /// and aliases. Not every query fills every field: only the 7.0 query selects is_video,
        /// only the 8 and 8.4 queries select artwork_path, and only the legacy, 7.0 and 7.1 queries
        /// select location_kind and the artwork format id, offset and length.
        /// </summary>
        private class MediaItemRow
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

            public MediaItemRow()
            {
            }

            /// <summary>
            /// Copies the row into record in three stages: plain fields and properties, then
            /// category and media type through ApplyMediaType, then file name, path, extension and
            /// MIME type from location. The last stage has its own catch, so a location that cannot
            /// be handled leaves those fields unset but keeps the record.
            /// </summary>
            public void CopyTo(MediaRecord record)
            {
                // ArtworkId is the artwork_id alias, which the legacy, 7.0 and 7.1 queries take
                // from item_extra.artwork_cache_id and the 8 and 8.4 queries from an artwork
                // token.
                record.Id = item_pid;
                record.SyncId = sync_id;
                record.AlbumId = album_pid;
                record.ArtistId = item_artist_pid;
                record.GenreId = genre_id;
                record.ArtworkId = artwork_id;
                // Source is KPV.Z when the item has a purchase history id or no sync id, and KPV.I
                // otherwise. The legacy query fixes purchase_history_id at 0 and uses item_pid as
                // sync_id, so a legacy item with a non-zero pid gets KPV.I.
                if (purchase_history_id != 0 || sync_id == 0L)
                {
                    record.Source = KPV.Z;
                }
                else
                {
                    record.Source = KPV.I;
                }
                record.Rating = user_rating;
                record.AlbumRating = album_user_rating;
                record.Season = season_number;
                record.BPM = bpm;
                record.Year = year;
                // Integer division drops the remainder, so 215999 ms becomes 215.
                record.Duration = total_time_ms / 1000;
                record.FileSize = file_size;
                record.PlayCountRecent = play_count_recent;
                record.PlayCountUser = play_count_user;
                record.SampleRate = sample_rate;
                record.Bitrate = bit_rate;
                record.TrackCount = track_count;
                record.TrackNumber = track_number;
                record.Compilation = is_compilation;
                record.DiscCount = disc_count;
                record.DiscNumber = disc_number;
                record.SkipCountUser = skip_count_user;
                record.SkipCountRecent = skip_count_recent;
                record.Volume = relative_volume;
                // Stored as the raw integer, so kinds not named in ItemMediaKind still reach the
                // record unchanged.
                record.MediaKind = (int)media_kind;
                record.Title = title;
                // Text columns go into the properties table under DSV keys; the location kind
                // entry may be replaced further down when it is empty.
                record.properties[DSV.DL] = item_artist;
                record.properties[DSV.Z] = album;
                record.properties[DSV.AL] = album_artist;
                record.properties[DSV.BL] = category;
                record.properties[DSV.QL] = comment;
                record.properties[DSV.VL] = composer;
                record.properties[DSV.PL] = description;
                record.properties[DSV.LL] = genre;
                record.properties[DSV.OL] = grouping;
                record.properties[DSV.WL] = location_kind;
                record.properties[DSV.BW] = feed_url;
                record.properties[DSV.IL] = series_name;
                record.properties[DSV.JL] = episode_id;
                record.AddedTime = GYN.I((double)date_created);
                record.ModifiedTime = GYN.I((double)date_modified);
                record.ReleasedDate = GYN.I((double)date_released);
                record.PurchasedDate = GYN.I((double)date_purchased);
                record.PlayedDate = GYN.I((double)date_played);
                record.SkippedDate = GYN.I((double)date_skipped);
                record.artwork_path = artwork_path;
                record.artwork_offset = artwork_offset;
                record.artwork_length = artwork_length;
                record.artwork_format_id = artwork_format_id;
                // A file_size of 0 or less marks the record as not synced.
                record.IsSynced = file_size > 0;
                // Set from the row before ApplyMediaType, which can only turn it on; the Mixed
                // case in ApplyMediaKind reads it, so this order must stay.
                record.is_video = is_video != 0;

                this.ApplyMediaType(record);
                try
                {
                    record.FileName = NKN.I(location);
                    record.Path = NKN.Z(path, location);
                    // The extension is stored without leading dots and feeds both the MIME type
                    // lookup and the location kind fallback.
                    record.Extension = NKN.QL(location).TrimStart('.');
                    record.MimeType = YKN.Z(record.Extension);
                    // A null or empty kind is replaced by one derived from the extension; the 8
                    // and 8.4 queries select no location_kind column.
                    if (string.IsNullOrEmpty(location_kind))
                    {
                        record.properties[DSV.WL] = this.GetLocationKind(record.Extension);
                    }
                }
                catch (Exception ex)
                {
                    JKN.Z("处理Iphone文件列表时发生异常!", ex);
                }
            }

            /// <summary>
            /// media_type decides first. A value that is none of the listed ones, such as None or
            /// an unlisted bit combination like 12, is handed to ApplyMediaKind and nothing else
            /// here runs. Video, VideoMixed and ITunesU turn is_video on while choosing the
            /// category.
            /// </summary>
            private void ApplyMediaType(MediaRecord record)
            {
                MediaCategoryType category;
                switch (media_type)
                {
                    case ItemMediaType.Music:
                        category = MediaCategoryType.Audio;
                        break;
                    case ItemMediaType.Podcast:
                    case ItemMediaType.VideoPodcast:
                        category = MediaCategoryType.Podcast;
                        break;
                    case ItemMediaType.Audiobook:
                        category = MediaCategoryType.Audiobook;
                        break;
                    case ItemMediaType.Video:
                    case ItemMediaType.VideoMixed:
                        category = MediaCategoryType.Video;
                        record.is_video = true;
                        break;
                    case ItemMediaType.MusicVideo:
                    case ItemMediaType.MusicVideoMixed:
                        category = MediaCategoryType.MusicVideo;
                        break;
                    case ItemMediaType.TVShow:
                        category = MediaCategoryType.TVShow;
                        break;
                    case ItemMediaType.AudioClip:
                    case ItemMediaType.Movie:
                    case ItemMediaType.MovieMixed:
                        category = MediaCategoryType.Movie;
                        break;
                    case ItemMediaType.ITunesU:
                        category = MediaCategoryType.ITunesU;
                        record.is_video = true;
                        break;
                    default:
                        this.ApplyMediaKind(record);
                        return;
                }
                record.Category = category;
                MediaType mediaType;
                // Audio-only types become Playable; every other type matched above becomes Video
                // and also sets is_video. Movie types land here as Video, whereas ApplyMediaKind
                // makes plain Movie Playable.
                switch (media_type)
                {
                    case ItemMediaType.Audiobook:
                    case ItemMediaType.Podcast:
                    case ItemMediaType.Music:
                    case ItemMediaType.AudioClip:
                        mediaType = MediaType.Playable;
                        break;
                    case ItemMediaType.VideoPodcast:
                    case ItemMediaType.TVShow:
                    case ItemMediaType.MusicVideo:
                    case ItemMediaType.MusicVideoMixed:
                    case ItemMediaType.Video:
                    case ItemMediaType.VideoMixed:
                    case ItemMediaType.Movie:
                    case ItemMediaType.MovieMixed:
                    case ItemMediaType.ITunesU:
                        mediaType = MediaType.Video;
                        record.is_video = true;
                        break;
                    default:
                        return;
                }
                record.MediaType = mediaType;
            }

            /// <summary>
            /// Reached only when media_type matched nothing. Kinds are compared by exact value, so
            /// an unlisted combination, as well as HomeVideo, Ringtone, VoiceMemo and Book, leaves
            /// Category and MediaType as they were.
            /// </summary>
            private void ApplyMediaKind(MediaRecord record)
            {
                MediaCategoryType category;
                switch (media_kind)
                {
                    case ItemMediaKind.None:
                    case ItemMediaKind.Music:
                        category = MediaCategoryType.Audio;
                        break;
                    case ItemMediaKind.Video:
                        category = MediaCategoryType.Video;
                        break;
                    // Mixed has no fixed category; is_video as copied from the row decides between
                    // Video and Audio.
                    case ItemMediaKind.Mixed:
                        if (record.is_video)
                        {
                            category = MediaCategoryType.Video;
                        }
                        else
                        {
                            category = MediaCategoryType.Audio;
                        }
                        break;
                    case ItemMediaKind.Podcast:
                    case ItemMediaKind.VideoPodcast:
                    case ItemMediaKind.PodcastMixed:
                    case ItemMediaKind.ITunesUPodcast:
                    case ItemMediaKind.ITunesUVideoPodcast:
                    case ItemMediaKind.ITunesUPodcastMixed:
                        category = MediaCategoryType.Podcast;
                        break;
                    case ItemMediaKind.Audiobook:
                    case ItemMediaKind.VideoAudiobook:
                        category = MediaCategoryType.Audiobook;
                        break;
                    case ItemMediaKind.MovieAlt:
                    case ItemMediaKind.MusicMovieAlt:
                    case ItemMediaKind.VideoMovieAlt:
                    case ItemMediaKind.Movie:
                    case ItemMediaKind.VideoMovie:
                        category = MediaCategoryType.Movie;
                        break;
                    case ItemMediaKind.MusicVideo:
                    case ItemMediaKind.VideoMusicVideo:
                    case ItemMediaKind.MixedMusicVideo:
                        category = MediaCategoryType.MusicVideo;
                        break;
                    case ItemMediaKind.TVShow:
                    case ItemMediaKind.VideoTVShow:
                        category = MediaCategoryType.TVShow;
                        break;
                    case ItemMediaKind.ITunesU:
                    case ItemMediaKind.VideoITunesU:
                        category = MediaCategoryType.ITunesU;
                        break;
                    default:
                        return;
                }
                record.Category = category;
                MediaType mediaType;
                switch (media_kind)
                {
                    // Mixed follows the same is_video test as the category switch, giving Video or
                    // Playable, so the two results agree.
                    case ItemMediaKind.Mixed:
                        if (record.is_video)
                        {
                            mediaType = MediaType.Video;
                        }
                        else
                        {
                            mediaType = MediaType.Playable;
                        }
                        break;
                    case ItemMediaKind.None:
                    case ItemMediaKind.Music:
                    case ItemMediaKind.Podcast:
                    case ItemMediaKind.Audiobook:
                    case ItemMediaKind.VideoAudiobook:
                    // MovieAlt and Movie count as Playable, while their Video and Music variants
                    // count as Video.
                    case ItemMediaKind.MovieAlt:
                    case ItemMediaKind.Movie:
                        mediaType = MediaType.Playable;
                        break;
                    case ItemMediaKind.Video:
                    case ItemMediaKind.VideoPodcast:
                    case ItemMediaKind.PodcastMixed:
                    case ItemMediaKind.MusicVideo:
                    case ItemMediaKind.VideoMusicVideo:
                    case ItemMediaKind.MixedMusicVideo:
                    case ItemMediaKind.MusicMovieAlt:
                    case ItemMediaKind.VideoMovieAlt:
                    case ItemMediaKind.TVShow:
                    case ItemMediaKind.VideoTVShow:
                    case ItemMediaKind.ITunesU:
                    case ItemMediaKind.VideoITunesU:
                    case ItemMediaKind.ITunesUPodcast:
                    case ItemMediaKind.ITunesUVideoPodcast:
                    case ItemMediaKind.VideoMovie:
                    case ItemMediaKind.ITunesUPodcastMixed:
                        mediaType = MediaType.Video;
                        break;
                    default:
                        return;
                }
                record.MediaType = mediaType;
            }

            /// <summary>
            /// Lower-cases the extension first, so "MP3" gives "Audio"; any extension not listed,
            /// including an empty one, falls through to "Video".
            /// </summary>
            private string GetLocationKind(string extension)
            {
                switch (extension.ToLower())
                {
                    case "aif":
                    case "aiff":
                    case "m4a":
                    case "mp3":
                        return "Audio";
                    case "mp4":
                    case "m4v":
                        return "Video";
                    case "pdf":
                    case "epub":
                        return "Book";
                    case "mov":
                        return "Movie";
                    case "wav":
                        return "Audio";
                    case "jpg":
                        return "Image";
                    case "png":
                        return "Image";
                }
                return "Video";
            }
        }

        /// <summary>
        /// Fields match the playlist query columns by name; CopyTo moves them onto a BMV.
        /// </summary>
        private class PlaylistRow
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
            public SOV distinguished_kind;
            public long store_cloud_id;

            public PlaylistRow()
            {
            }

            public void CopyTo(BMV playlist)
            {
                playlist.I = this.container_pid;
                playlist.vn = this.parent_pid;
                playlist.vr = GYN.I((double)this.date_created);
                playlist.vs = GYN.I((double)this.date_modified);
                playlist.vw = this.description;
                playlist.vl = this.name;
                playlist.Z = this.smart_is_folder;
                playlist.vm = this.smart_is_dynamic;
                FJP kind;
                // The kind depends only on smart_is_dynamic: dynamic gives FJP.IsAutomaticPlaylist
                // and anything else FJP.IsStaticPlaylist, whatever smart_is_folder or
                // smart_is_genius say.
                if (playlist.vm)
                {
                    kind = FJP.IsAutomaticPlaylist;
                }
                else
                {
                    kind = FJP.IsStaticPlaylist;
                }
                playlist.vq = kind;
                // DL is true only for a hidden playlist whose distinguished_kind is 0; LL is the
                // plain hidden flag, so a hidden distinguished playlist has LL true and DL false.
                playlist.DL = (this.distinguished_kind == 0 && is_hidden);
                playlist.LL = is_hidden;
                playlist.WL = has_been_shuffled;
                playlist.QL = is_reversed;
                playlist.vu = shuffle_items;
                playlist.vt = play_order;
                playlist.vo = smart_criteria;
                playlist.vx = album_field_order;
                playlist.vv = distinguished_kind;
                playlist.vy = store_cloud_id;
            }
        }

        private class AlbumRow
        {
            public long id;
            public string name;
            public string feedurl;

            public AlbumRow()
            {
            }

            public void CopyTo(AIV album)
            {
                album.I = id;
                album.qs = name;
                album.Z = feedurl;
            }
        }

        private class ArtistRow
        {
            public long id;
            public string name;

            public ArtistRow()
            {
            }

            public void CopyTo(AIV artist)
            {
                artist.I = id;
                artist.qs = name;
            }
        }

        private class ItemsProcessor : POV
        {
            private OOV source;
            /// <summary>
            /// Keyed by both sync id and pid, filled once in the constructor.
            /// </summary>
            private Dictionary<long, MediaRecord> recordsById = new Dictionary<long, MediaRecord>();
            private ICollection<MediaRecord> records;

            public ItemsProcessor(OOV source)
            {
                this.source = source;
                // Every record is indexed by its sync id and, when different, by its pid; a key of
                // 0 is never stored. A later record with the same key overwrites an earlier one,
                // e.g. when one record's pid equals another's sync id; with the legacy query pid
                // and sync id are equal, so each record is stored once.
                records = source.DL(MediaCategoryType.All);
                foreach (MediaRecord record in records)
                {
                    long syncId = record.SyncId;
                    if (syncId != 0L)
                    {
                        recordsById[syncId] = record;
                    }
                    long id = record.Id;
                    if (id != 0L && id != syncId)
                    {
                        recordsById[id] = record;
                    }
                }
            }

            /// <summary>
            /// Accepts either a sync id or a pid; returns null when neither is in the index.
            /// </summary>
            public MediaRecord I(long id)
            {
                MediaRecord record;
                recordsById.TryGetValue(id, out record);
                return record;
            }

            /// <summary>
            /// All returns the stored collection itself. Otherwise a record is kept when all of its
            /// category flags lie inside the requested set: for Audio|Video, Audio and Video
            /// records pass but a Podcast record does not.
            /// </summary>
            public ICollection<MediaRecord> Z(MediaCategoryType category)
            {
                if (category == MediaCategoryType.All)
                {
                    return records;
                }
                List<MediaRecord> result = new List<MediaRecord>();
                foreach (MediaRecord record in records)
                {
                    MediaCategoryType recordCategory = record.Category;
                    if ((recordCategory & category) == recordCategory)
                    {
                        result.Add(record);
                    }
                }
                return result;
            }

            public ICollection<BMV> DL()
            {
                // Passed straight to the source without caching, unlike the item lists.
                return source.QL();
            }

            public ICollection<long> LL(long id)
            {
                return source.VL(id);
            }
        }
        /// <summary>
        /// Several values are unions of single flags: MusicVideoMixed 0x408 = MusicVideo 1024 |
        /// Music 8, VideoMixed 0x808 = Video 0x800 | Music 8, MovieMixed 0x1800 = Movie 0x1000 |
        /// Video 0x800. The switches compare whole values, so only these exact combinations are
        /// recognised.
        /// </summary>
        [Flags]
        private enum ItemMediaType
        {
            None = 0,
            Audiobook = 2,
            Podcast = 4,
            Music = 8,
            AudioClip = 32,
            VideoPodcast = 256,
            TVShow = 512,
            MusicVideo = 1024,
            MusicVideoMixed = 0x408,
            Video = 0x800,
            VideoMixed = 0x808,
            Movie = 0x1000,
            MovieMixed = 0x1800,
            ITunesU = 0x2000
        }

        /// <summary>
        /// Many values are bit unions of others, e.g. VideoTVShow 66 = TVShow 64 | Video 2 and
        /// VideoMovie 0x200002 = Movie | Video; ApplyMediaKind matches exact values only.
        /// </summary>
        private enum ItemMediaKind
        {
            None = 0,
            Music = 1,
            Video = 2,
            Mixed = 3,
            PodcastMixed = 12,
            Podcast = 4,
            VideoPodcast = 6,
            Audiobook = 8,
            VideoAudiobook = 10,
            Movie = 0x200000,
            MovieAlt = 0x202000,
            VideoMovie = 0x200002,
            VideoMovieAlt = 0x202002,
            MusicMovieAlt = 0x202001,
            MusicVideo = 33,
            VideoMusicVideo = 34,
            MixedMusicVideo = 35,
            TVShow = 64,
            VideoTVShow = 66,
            HomeVideo = 0x100000,
            ITunesU = 0x400,
            VideoITunesU = 0x402,
            ITunesUPodcast = 0x2004,
            ITunesUVideoPodcast = 0x2006,
            ITunesUPodcastMixed = 0x200C,
            Ringtone = 0x400000,
            VoiceMemo = 0x800000,
            Book = 0x4000
        }
        /// <summary>
        /// Copied from connection.I.I in the constructor and used to pick the item and artwork id
        /// queries.
        /// </summary>
        private Version deviceVersion;
        private string databasePath;
        /// <summary>
        /// Created in the constructor; XL(true) calls its I() during Dispose.
        /// </summary>
        private EKQ database;
        /// <summary>
        /// Used for major version 7 with minor 1 or higher; its column list is that of
        /// ItemsIos70Sql without item.is_video.
        /// </summary>
        private const string ItemsIos71Sql =
        " select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id,item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item_extra.artwork_cache_id as artwork_id,  item_extra.date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , item_extra.is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate , item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, location_kind.kind as location_kind, album_artist.album_artist ,artwork_info.format_id as artwork_format_id, artwork_info.offset as artwork_offset, artwork_info.length as artwork_length from item left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on  item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on item.genre_id =genre.genre_id left join item_stats on item.item_pid = item_stats.item_pid left join category on item_extra.category_id = category.category_id left join composer on item.composer_pid = composer.composer_pid left join location_kind on item_extra.location_kind_id = location_kind.location_kind_id left join artwork_info on item_extra.artwork_cache_id=artwork_info.cache_id and artwork_info.format_id=268500717 ";
        /// <summary>
        /// Used for 7.0; the only item query here that selects item.is_video, which ApplyMediaKind
        /// relies on for Mixed items.
        /// </summary>
        private const string ItemsIos70Sql =
        " select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id, item.is_video,item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item_extra.artwork_cache_id as artwork_id,  item_extra.date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , item_extra.is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate , item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, location_kind.kind as location_kind, album_artist.album_artist ,artwork_info.format_id as artwork_format_id, artwork_info.offset as artwork_offset, artwork_info.length as artwork_length from item left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on  item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on item.genre_id =genre.genre_id left join item_stats on item.item_pid = item_stats.item_pid left join category on item_extra.category_id = category.category_id left join composer on item.composer_pid = composer.composer_pid left join location_kind on item_extra.location_kind_id = location_kind.location_kind_id left join artwork_info on item_extra.artwork_cache_id=artwork_info.cache_id and artwork_info.format_id=268500717 ";
        /// <summary>
        /// Used from major version 8 when TYV.I does not hold for 8.4. Artwork comes from
        /// item_artwork.best_artwork_token and artwork.relative_path instead of artwork_info, and
        /// is_podcast and is_itunes_u are fixed at 0.
        /// </summary>
        private const string ItemsIos8Sql =
        "select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id, 0 as is_podcast, 0 as is_itunes_u,item_artwork.best_artwork_token as artwork_id, item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item_extra.date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , item_extra.is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate, item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, album_artist.album_artist, artwork.relative_path as artwork_path from item left join item_artwork on item.item_pid = item_artwork.item_pid  left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on genre.genre_id = item.genre_id left join item_stats on item_stats.item_pid = item.item_pid left join category on category.category_id = item_extra.category_id left join composer on composer.composer_pid = item.composer_pid left join artwork on item_artwork.best_artwork_token=artwork.artwork_token ";
        /// <summary>
        /// Used when TYV.I holds for 8.4. Artwork is joined through artwork_token on entity_pid;
        /// date_created is read from item.date_added and is_compilation is always 0.
        /// </summary>
        private const string ItemsIos84Sql =
        "select item.item_pid, item.media_type, item.disc_number , item.track_number , item.album_pid, item.item_artist_pid, item.genre_id, item.base_location_id, 0 as is_podcast, 0 as is_itunes_u,artwork.artwork_token as artwork_id, item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms, item.date_added as date_created,item_extra.date_modified , item_extra.file_size, item_extra.grouping, item_extra.disc_count, item_extra.track_count,  item_extra.media_kind , 0 as is_compilation , item_extra.year , item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , item_store.date_released, item_store.date_purchased, item_store.feed_url, item_store.store_kind, item_store.sync_id as sync_id, item_store.account_id as account_id, item_store.purchase_history_id as purchase_history_id, item_video.season_number,item_video.episode_id, item_playback.sample_rate, item_playback.bit_rate, item_playback.relative_volume,category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, album_artist.album_artist, artwork.relative_path as artwork_path from item left join artwork_token on item.item_pid = artwork_token.entity_pid  left join item_extra on item.item_pid = item_extra.item_pid left join item_store on item.item_pid = item_store.item_pid left join item_video on item.item_pid = item_video.item_pid left join item_playback on item.item_pid = item_playback.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on genre.genre_id = item.genre_id left join item_stats on item_stats.item_pid = item.item_pid left join category on category.category_id = item_extra.category_id left join composer on composer.composer_pid = item.composer_pid left join artwork on  artwork_token.artwork_token=artwork.artwork_token ";
        private const string GroupByItemPidSql = " group by item.item_pid ";
        /// <summary>
        /// Used below major version 7. Most details come from item_extra, with no item_store,
        /// item_video or item_playback join; sync_id repeats the item pid, and purchase_history_id
        /// and account_id are fixed at 0.
        /// </summary>
        private const string ItemsLegacySql =
        "select item.item_pid, item.media_type, item.disc_number , item.track_number ,item.base_location_id, item.item_pid as sync_id, 0 as purchase_history_id, 0 as account_id, item.album_pid, item.item_artist_pid, item.genre_id, item_extra.title, base_location.path, item_extra.location, item_extra.total_time_ms,  item_extra.artwork_cache_id as artwork_id,  item_extra.date_created,item_extra.date_modified , item_extra.date_released, item_extra.date_purchased, item_extra.feed_url, item_extra.season_number, item_extra.is_podcast, item_extra.is_itunes_u, item_extra.file_size, item_extra.grouping, item_extra.sample_rate, item_extra.bit_rate , item_extra.episode_id, item_extra.disc_count, item_extra.track_count, item_extra.store_kind, item_extra.media_kind , item_extra.is_compilation , item_extra.year ,item_extra.relative_volume, item_extra.comment, item_extra.grouping ,item_extra.description, item_extra.bpm ,item_stats.date_played , item_stats.date_skipped ,item_stats.play_count_user , item_stats.play_count_recent ,item_stats.skip_count_user ,item_stats.skip_count_recent ,item_stats.play_count_user,item_stats.user_rating, item_artist.series_name, item_artist.item_artist , category.category, genre.genre, composer.composer, album.album, album.user_rating as album_user_rating, location_kind.kind as location_kind, album_artist.album_artist ,artwork_info.format_id as artwork_format_id, artwork_info.offset as artwork_offset, artwork_info.length as artwork_length from item left join item_extra on item.item_pid = item_extra.item_pid left join item_artist on item.item_artist_pid = item_artist.item_artist_pid left join base_location on item.base_location_id = base_location.base_location_id left join album on item.album_pid = album.album_pid left join album_artist on album.album_artist_pid = album_artist.album_artist_pid left join genre on genre.genre_id = item.genre_id left join item_stats on item_stats.item_pid = item.item_pid left join category on category.category_id = item.category_id left join composer on composer.composer_pid = item.composer_pid left join location_kind on location_kind.location_kind_id = item.location_kind_id left join artwork_info on item_extra.artwork_cache_id=artwork_info.cache_id  and artwork_info.format_id=24510838";
    }
}

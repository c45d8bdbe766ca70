using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Medias;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// The operations on the device's legacy library file (iTunesCDB) that the media library
    /// needs, over the iTunesCDB component (a native COM server: it parses the file, edits its
    /// tracks and playlists, and writes it back with the device's hash). Every call of the
    /// component returns 0 on success.
    /// </summary>
    internal static class iTunesCDBHelper
    {
        /// <summary>Seconds between 1904-01-01 (the file's epoch) and 1970-01-01.</summary>
        private const long MacEpochOffset = 2082844800L;
        private const int MaxPlaylistNameLength = 255;

        /// <summary>
        /// A new iTunesCDB object of the component; null when the component cannot be created.
        /// The component is a Windows COM server the host installs beside iTunes; its class is
        /// not registered with this runtime (and not known to this library), so here there is
        /// none: the callers then treat the device's file as unreadable and leave it as it is,
        /// the device's media database (MediaLibrary.sqlitedb) being the one it plays from.
        /// </summary>
        public static iTunesCDB CreateiTunesCDB()
        {
            return null;
        }

        /// <summary>Releases the object (null is allowed).</summary>
        public static void DestroyiTunesCDB(iTunesCDB cdb)
        {
            if (cdb != null && Marshal.IsComObject(cdb))
            {
                Marshal.FinalReleaseComObject(cdb);
            }
        }

        /// <summary>The track with the persistent id; pid 0 when the file has none.</summary>
        public static MEDIA GetCDBMediaByPid(iTunesCDB cdb, long pid)
        {
            MEDIA media;
            if (cdb == null || cdb.GetMediaTrackByPid(pid, out media) != 0)
            {
                return new MEDIA();
            }
            return media;
        }

        /// <summary>
        /// The persistent ids of the tracks of a playlist, in order; gives the component's result
        /// (0 on success).
        /// </summary>
        public static int GetPlaylistItemPids(long playlistPid, iTunesCDB cdb, out long[] items, out int length)
        {
            items = new long[0];
            length = 0;
            if (cdb == null)
            {
                return -1;
            }
            int count;
            int ret = cdb.GetPlayListItemCount(playlistPid, out count);
            if (ret != 0)
            {
                return ret;
            }
            List<long> pids = new List<long>(Math.Max(count, 0));
            for (int i = 0; i < count; i++)
            {
                long pid;
                ret = cdb.GetPlayListItem(playlistPid, i, out pid);
                if (ret != 0)
                {
                    return ret;
                }
                pids.Add(pid);
            }
            items = pids.ToArray();
            length = items.Length;
            return 0;
        }

        /// <summary>
        /// Makes the file's tracks and playlists those of the media database: tracks and playlists
        /// the database no longer has are removed, new ones added, and the names and members of
        /// the others updated. False when a change of the component fails.
        /// </summary>
        public static bool ModifyCDByDB(iTunesCDB cdb, IMediaDBDict db)
        {
            if (cdb == null || db == null)
            {
                return false;
            }
            try
            {
                bool ok = true;
                Dictionary<long, PlayableMedia.MediaRecord> records = new Dictionary<long, PlayableMedia.MediaRecord>();
                foreach (PlayableMedia.MediaRecord record in db.GetMedias(MediaCategoryType.PlayableMask | MediaCategoryType.Ringtone | MediaCategoryType.VoiceMemo))
                {
                    records[Pid(record)] = record;
                }

                int trackCount = cdb.GetMediaCounts();
                List<long> stale = new List<long>();
                HashSet<long> present = new HashSet<long>();
                for (int i = 0; i < trackCount; i++)
                {
                    MEDIA track;
                    string other;
                    if (cdb.GetMediaTrack(i, out track, out other) == 0 && track.pid != 0)
                    {
                        present.Add(track.pid);
                        if (!records.ContainsKey(track.pid))
                        {
                            stale.Add(track.pid);
                        }
                    }
                }
                foreach (long pid in stale)
                {
                    ok &= cdb.DelList(pid, ListType.Media) == 0;
                }
                foreach (KeyValuePair<long, PlayableMedia.MediaRecord> pair in records)
                {
                    ok &= present.Contains(pair.Key) ? EditTrack(cdb, pair.Key, pair.Value) : AddTrack(cdb, pair.Key, pair.Value);
                }

                ok &= ModifyPlaylists(cdb, db);
                return ok;
            }
            catch (COMException ex)
            {
                Loger.Write("ModifyCDByDB", ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the file, hashed for the device (its product type chooses the hash), into the
        /// stream.
        /// </summary>
        public static void ReadCDBContent(iTunesCDB cdb, string productType, string uniqueDeviceId, Stream outStream)
        {
            if (cdb == null)
            {
                throw new ArgumentNullException("cdb");
            }
            HashVersion hash = GetHashVersion(productType);
            int size;
            int ret = cdb.WriteSize(uniqueDeviceId, hash, out size);
            if (ret != 0 || size <= 0)
            {
                throw new IOException(string.Format("iTunesCDB WriteSize failed: {0}", ret));
            }
            byte[] buffer = new byte[size];
            ret = cdb.Write((int)hash, buffer, size);
            if (ret != 0)
            {
                throw new IOException(string.Format("iTunesCDB Write failed: {0}", ret));
            }
            outStream.Write(buffer, 0, size);
        }

        /// <summary>
        /// Builds a new file from the media database and writes it to the device at
        /// <paramref name="path"/>; the new object, or null when it could not be built or written.
        /// </summary>
        public static iTunesCDB RepairCDB(IMediaDBDict db, AMDevice device, string path)
        {
            iTunesCDB cdb = CreateiTunesCDB();
            if (cdb == null)
            {
                return null;
            }
            try
            {
                if (cdb.CreateNewiTunesCDB(iTunesCDBVersion.iOS, GetDevType(device)) == 0 && ModifyCDByDB(cdb, db))
                {
                    using (Stream outStream = device.FileService.Create(path))
                    {
                        ReadCDBContent(cdb, device.Info.ProductType, device.UDID.ToLower(), outStream);
                    }
                    return cdb;
                }
            }
            catch (Exception ex)
            {
                Loger.Write("RepairCDB", ex);
            }
            DestroyiTunesCDB(cdb);
            return null;
        }

        private static long Pid(PlayableMedia.MediaRecord record)
        {
            return record.SyncId != 0 ? record.SyncId : record.Id;
        }

        private static bool AddTrack(iTunesCDB cdb, long pid, PlayableMedia.MediaRecord record)
        {
            long artworkId;
            long.TryParse(record.ArtworkId, out artworkId);
            int ext = string.Equals(record.Extension, "mp3", StringComparison.OrdinalIgnoreCase) ? (int)MediaExtension.MP3 : (int)MediaExtension.MP4;
            bool video = (record.MediaType & MediaType.Video) == MediaType.Video;
            int ret = cdb.AddList(pid, ListType.Media, ext, 0, MacTime(record.ModifiedTime), (int)record.FileSize,
                (int)(record.Duration * 1000), record.TrackNumber, record.Year, record.Bitrate, record.SampleRate,
                MacTime(record.AddedTime), artworkId != 0 ? 1 : 0, 0, video ? 1 : 0, (int)GetCategory(record.Category),
                MacTime(record.ReleasedDate), (int)artworkId, 0);
            if (ret != 0)
            {
                return false;
            }
            bool ok = true;
            foreach (KeyValuePair<CDBMediaTagType, string> tag in Tags(record))
            {
                if (!string.IsNullOrEmpty(tag.Value))
                {
                    ok &= cdb.AddListName(pid, ListType.Media, (int)tag.Key, tag.Value) == 0;
                }
            }
            return ok;
        }

        private static bool EditTrack(iTunesCDB cdb, long pid, PlayableMedia.MediaRecord record)
        {
            bool ok = true;
            foreach (KeyValuePair<CDBMediaTagType, string> tag in Tags(record))
            {
                if (tag.Key != CDBMediaTagType.Path)
                {
                    ok &= cdb.EditListName(pid, ListType.Media, (int)tag.Key, tag.Value ?? string.Empty) == 0;
                }
            }
            return ok;
        }

        private static IEnumerable<KeyValuePair<CDBMediaTagType, string>> Tags(PlayableMedia.MediaRecord record)
        {
            yield return new KeyValuePair<CDBMediaTagType, string>(CDBMediaTagType.Title, record.Title);
            yield return new KeyValuePair<CDBMediaTagType, string>(CDBMediaTagType.Path, Location(record.Path));
            yield return new KeyValuePair<CDBMediaTagType, string>(CDBMediaTagType.Album, record.Album);
            yield return new KeyValuePair<CDBMediaTagType, string>(CDBMediaTagType.Artist, record.Artist);
            yield return new KeyValuePair<CDBMediaTagType, string>(CDBMediaTagType.Genre, record.Genre);
            yield return new KeyValuePair<CDBMediaTagType, string>(CDBMediaTagType.Composer, record.Composer);
            yield return new KeyValuePair<CDBMediaTagType, string>(CDBMediaTagType.AlbumArtist, record.AlbumArtist);
        }

        /// <summary>The file's form of a device path: ':' between the parts, no leading one.</summary>
        private static string Location(string path)
        {
            return string.IsNullOrEmpty(path) ? path : ":" + path.TrimStart('/').Replace('/', ':');
        }

        private static bool ModifyPlaylists(iTunesCDB cdb, IMediaDBDict db)
        {
            bool ok = true;
            long masterPid;
            if (cdb.GetDefaultPlayListPid(out masterPid) != 0)
            {
                masterPid = 0;
            }
            Dictionary<long, Playlist.PlaylistRecord> playlists = new Dictionary<long, Playlist.PlaylistRecord>();
            foreach (Playlist.PlaylistRecord record in db.GetPlaylists())
            {
                playlists[record.Id] = record;
            }

            HashSet<long> present = new HashSet<long>();
            int count;
            if (cdb.GetPlayListCount(out count) == 0)
            {
                for (int i = 0; i < count; i++)
                {
                    long pid;
                    if (cdb.GetPlayListPid(i, out pid) == 0)
                    {
                        present.Add(pid);
                    }
                }
            }
            foreach (long pid in present)
            {
                if (pid != masterPid && !playlists.ContainsKey(pid))
                {
                    ok &= cdb.DelPlayList(pid) == 0;
                }
            }
            foreach (Playlist.PlaylistRecord record in playlists.Values)
            {
                if (record.Id == masterPid)
                {
                    continue;
                }
                string name = record.Title ?? string.Empty;
                if (name.Length > MaxPlaylistNameLength)
                {
                    name = name.Substring(0, MaxPlaylistNameLength);
                }
                if (present.Contains(record.Id))
                {
                    ok &= cdb.EditPlayListName(record.Id, name) == 0;
                }
                else
                {
                    int now = MacTime(DateTime.Now);
                    ok &= cdb.AddPlayList(record.Id, 0, record.smartCriteria != null && record.smartCriteria.Length > 0 ? 1 : 0,
                        0, 0, 0, record.parentid, MacTime(record.CreateTime), (int)record.DistinguishedKind, 1, now, name) == 0;
                }

                long[] items;
                int length;
                GetPlaylistItemPids(record.Id, cdb, out items, out length);
                HashSet<long> current = new HashSet<long>(items);
                HashSet<long> wanted = new HashSet<long>(db.GetPlaylistMediaIds(record.Id));
                foreach (long item in current)
                {
                    if (!wanted.Contains(item))
                    {
                        ok &= cdb.DelPlayListItem(record.Id, item) == 0;
                    }
                }
                foreach (long item in wanted)
                {
                    if (!current.Contains(item))
                    {
                        ok &= cdb.AddPlayListItem(record.Id, item) == 0;
                    }
                }
            }
            return ok;
        }

        private static CDBMediaCategoryType GetCategory(MediaCategoryType category)
        {
            if ((category & MediaCategoryType.Podcast) != 0) return CDBMediaCategoryType.AudioPodcast;
            if ((category & MediaCategoryType.AudioBook) != 0) return CDBMediaCategoryType.AudioBook;
            if ((category & MediaCategoryType.Ringtone) != 0) return CDBMediaCategoryType.Tones;
            if ((category & MediaCategoryType.VoiceMemo) != 0) return CDBMediaCategoryType.VoiceMemos;
            if ((category & MediaCategoryType.MusicVideo) != 0) return CDBMediaCategoryType.MusicVideo;
            if ((category & MediaCategoryType.TVShow) != 0) return CDBMediaCategoryType.TVShow;
            if ((category & MediaCategoryType.HomeVideo) != 0) return CDBMediaCategoryType.HomeVideos;
            if ((category & MediaCategoryType.iTunesU) == MediaCategoryType.iTunesU) return CDBMediaCategoryType.AudioiTunesU;
            if ((category & MediaCategoryType.Movie) != 0) return CDBMediaCategoryType.Movie;
            return CDBMediaCategoryType.Music;
        }

        /// <summary>
        /// The hash the device checks the file with: hashAB, the one of the iOS devices (the
        /// product type is kept for the component's other device kinds).
        /// </summary>
        private static HashVersion GetHashVersion(string productType)
        {
            return HashVersion.HashAB;
        }

        private static DevType GetDevType(AMDevice device)
        {
            int major = device.Info.ProductVersion.Major;
            if (major <= 5) return DevType.IOS5;
            if (major >= 9) return DevType.IOS9;
            return (DevType)((int)DevType.IOS5 + (major - 5));
        }

        /// <summary>Seconds since 1904-01-01 (local time), as the file keeps times; 0 for none.</summary>
        private static int MacTime(DateTime time)
        {
            if (time == DateTime.MinValue)
            {
                return 0;
            }
            long unix = (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            return unchecked((int)(uint)(unix + MacEpochOffset));
        }
    }
}

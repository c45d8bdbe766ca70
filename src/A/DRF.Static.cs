/*
 * Drives a client object obtained through COM interop to build or synchronise a device's media
 * library of tracks and playlists. The code maps device version and product strings to a cluster
 * and open mode, and wraps the client's status-returning calls in helpers that return a bool or
 * throw. BuildLibrary opens a fresh library, adds every track and playlist, then exports the
 * database into a stream on the device. SyncLibrary instead prunes device tracks and playlists
 * against the library model, adds missing tracks and refills playlists. A client must come from
 * CreateAfcClient or OpenLibrary before other calls, and ReleaseAfcClient ends its use; the only
 * shared state is the lazily built extension table behind GetMimeType.
 */
namespace A
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using ZALRELIN.Device;

    internal static partial class DRF
    {
        /// <summary>
        /// Filled on the first GetMimeType call and reused afterwards. It maps a lower-case
        /// extension without its dot to a case number that GetMimeType's switch turns into a MIME
        /// string.
        /// </summary>
        private static Dictionary<string, int> mimeTypeIndex;

        /// <summary>
        /// Wraps the raw handle from TryCreateAfcHandle in a managed object. When handle creation
        /// fails the handle stays IntPtr.Zero, Marshal.GetObjectForIUnknown throws, and the catch
        /// logs the message and returns the BDG.I fallback, so the bool from TryCreateAfcHandle is
        /// never the deciding path.
        /// </summary>
        public static YQF CreateAfcClient()
        {
            YQF afcClient = BDG.I;
            try
            {
                IntPtr csh = IntPtr.Zero;
                bool raw = TryCreateAfcHandle(out csh);
                afcClient = NFG.I(Marshal.GetObjectForIUnknown(csh));
                // The runtime wrapper from GetObjectForIUnknown takes its own reference, so the
                // reference that came with the handle is dropped here; the wrapper keeps the
                // object alive until ReleaseAfcClient.
                int res2 = Marshal.Release(csh);
            }
            catch (Exception e)
            {
                VPK.I(ZAG.I("Start to AFC Handle ", e.Message), UPK.Z);
                afcClient = BDG.I;
            }
            return afcClient;
        }

        /// <summary>
        /// Release the COM object for the file system implementation
        /// </summary>
        /// <param name="afcClient"></param>
        public static void ReleaseAfcClient(YQF afcClient)
        {
            if (afcClient != null)
            {
                // FinalReleaseComObject drops every reference the runtime wrapper holds, so the
                // client cannot be used after this call, including by any other variable that
                // still points to it.
                int res = Marshal.FinalReleaseComObject(afcClient);
            }
        }

        /// <summary>
        /// Chooses a cluster from the device version and product string, creates a client and opens
        /// it in a mode derived from that cluster. Returns false with afcClient left null when the
        /// device is not recognised. On a zero status it renames the master folder to libraryName;
        /// a failed rename does not change the result.
        /// </summary>
        public static bool OpenLibrary(int majorVersion, string productType, string libraryName, string deviceId, out YQF afcClient)
        {
            afcClient = null;
            bool raw = true;
            BRF cluster = GetDeviceCluster(majorVersion, productType);
            if (cluster == BRF.I)
            {
                return false;
            }
            afcClient = CreateAfcClient();
            if (afcClient == null)
            {
                return false;
            }
            // Clusters BB, Z and AB (the iPod, iPad and iPhone results of GetDeviceCluster) open
            // with ZQF.I; every other cluster, including all version-based ones, opens with ZQF.Z.
            ZQF mode = ZQF.Z;
            if (cluster == BRF.BB)
            {
                mode = ZQF.I;
            }
            else if (cluster == BRF.Z || cluster == BRF.AB)
            {
                mode = ZQF.I;
            }
            raw = afcClient.IC(mode, cluster) == 0;
            if (raw)
            {
                long seek = 0;
                if (GetMasterFolder(afcClient, out seek))
                {
                    bool renamed = SetPlaylistName(afcClient, seek, libraryName);
                }
            }
            return raw;
        }

        /// <summary>
        /// Returns true only when the factory call gives a non-zero handle; a zero handle and an
        /// exception are both logged and give false with handle left at IntPtr.Zero.
        /// </summary>
        private static bool TryCreateAfcHandle(out IntPtr handle)
        {
            bool afcClient = true;
            handle = IntPtr.Zero;
            try
            {
                handle = XQF.anv(Type.GetTypeFromHandle(IFG.I()));
                if (handle == IntPtr.Zero)
                {
                    VPK.I("Fail to create the AFC Client", UPK.Z);
                    afcClient = false;
                }
            }
            catch (Exception e)
            {
                VPK.I(ZAG.I("Fail to create the AFC Client ", e.Message), UPK.Z);
                afcClient = false;
            }
            return afcClient;
        }

        /// <summary>
        /// An empty or null product string gives BRF.I, which OpenLibrary treats as unsupported.
        /// For major version 4 and above the version alone decides: 5 gives EB, 6 gives FB, 7 gives
        /// GB, 8 gives HB, and any other value, including 4 or 9, gives IB. Below 4 the product
        /// string decides instead.
        /// </summary>
        private static BRF GetDeviceCluster(int majorVersion, string productType)
        {
            BRF i = BRF.I;
            if (String.IsNullOrEmpty(productType))
            {
                return i;
            }
            i = BRF.GB;
            if (majorVersion >= 4)
            {
                switch (majorVersion)
                {
                    case 5:
                        {
                            i = BRF.EB;
                            break;
                        }
                    case 6:
                        {
                            i = BRF.FB;
                            break;
                        }
                    case 7:
                        {
                            i = BRF.GB;
                            break;
                        }
                    case 8:
                        {
                            i = BRF.HB;
                            break;
                        }
                    default:
                        {
                            i = BRF.IB;
                            break;
                        }
                }
            }
            else
            {
                // The substring checks are case-insensitive and run in order, so a string such as
                // "iPod5,1" becomes "ipod5,1" and matches the first branch. A string matching none
                // of the three is logged and gives BRF.I.
                string model = productType.ToLower();
                if (model.Contains("ipod"))
                {
                    i = BRF.BB;
                }
                else if (model.Contains("iphone"))
                {
                    i = BRF.AB;
                }
                else if (model.Contains("ipad"))
                {
                    i = BRF.Z;
                }
                else
                {
                    i = BRF.I;
                    VPK.I("is a new mode." + model + "Please contact us to fix it", UPK.Z);
                }
            }
            return i;
        }

        /// <summary>
        /// Sets count bytes from offset to zero in place; offset plus count must not exceed the
        /// buffer length, or the loop throws IndexOutOfRangeException once it passes the end.
        /// </summary>
        private static void ClearBytes(ref byte[] buffer, int offset, int count)
        {
            for (int index = offset; index < offset + count; index++)
            {
                buffer[index] = 0;
            }
        }

        /// <summary>
        /// Picks a mode from the lower-cased product string, asks the client for the size of the
        /// export in that mode, fills a buffer of that size, and writes it to output. Returns false
        /// when either call reports a non-zero status or when the reported size is zero. A null
        /// productType throws at ToLower.
        /// </summary>
        public static bool ExportDatabase(YQF afcClient, string productType, string deviceId, Stream output)
        {
            int length = 0;
            SQF mode = SQF.AB;
            productType = productType.ToLower();
            // The checks run in this order, so a string containing "ts" wins over the later tests:
            // "ts" gives Z, then "mp4", "mp3", "aac" or "ipod" give I, then "mov" or "m4v" give
            // BB, and anything else keeps AB.
            if (productType.Contains("ts"))
            {
                mode = SQF.Z;
            }
            else if (productType.Contains("mp4") || productType.Contains("mp3") || productType.Contains("aac") || productType.Contains("ipod"))
            {
                mode = SQF.I;
            }
            else if (productType.Contains("mov") || productType.Contains("m4v"))
            {
                mode = SQF.BB;
            }
            bool result = afcClient.BB(deviceId, mode, out length) == 0;
            if (!result)
            {
                return false;
            }
            byte[] buffer = new byte[length];
            // The mode is passed again as an int so the fill call reads the same export whose size
            // was just reported.
            result = afcClient.CB((int)mode, buffer, length) == 0;
            if (!result)
            {
                return false;
            }
            if (buffer.Length != 0)
            {
                output.Write(buffer, 0, length);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Two-step read like ExportDatabase: first the size, then a buffer of exactly that size is
        /// filled and written whole. Unlike ExportDatabase a zero size still writes nothing and
        /// returns true.
        /// </summary>
        public static bool WriteLibraryData(YQF afcClient, Stream output)
        {
            int length = 0;
            bool result = afcClient.I(out length) == 0;
            if (!result)
            {
                return false;
            }
            byte[] buffer = new byte[length];
            result = afcClient.Z(buffer, length) == 0;
            if (!result)
            {
                return false;
            }
            output.Write(buffer, 0, buffer.Length);
            return true;
        }

        /// <summary>
        /// Only the status of the query decides the result; every value it reports is discarded, so
        /// a zero status is taken to mean the folder id exists.
        /// </summary>
        public static bool FolderExists(YQF afcClient, long folderId)
        {
            int res = 0;
            int ret = 0;
            long file_size = 0;
            int blocksize = 0;
            int isize = 0;
            int @ref = 0;
            int hardLink = 0;
            int mtime = 0;
            int ctime = 0;
            string linktarget = string.Empty;
            return afcClient.QB(folderId, out ret, out res, out res, out res, out file_size, out blocksize, out isize, out @ref, out hardLink, ref linktarget, out mtime, out ctime) == 0;
        }

        public static bool WritePlaylist(YQF afcClient, JXF.IXF playlist)
        {
            // The playlist's bools are passed as 1 or 0, the fifth argument is 1 only for the
            // ZPF.GB kind, the kind itself goes in as an int, and the date is converted through
            // YNK.HB before the name is passed last.
            return afcClient.UB(playlist.I, playlist.JB ? 1 : 0, playlist.EB ? 1 : 0, 0, (playlist.afc != ZPF.GB) ? 0 : 1, 0, 0L, 0, (int)playlist.afc, 0, (int)YNK.HB(playlist.aez), playlist.aeu) == 0;
        }

        public static bool RemovePlaylist(YQF afcClient, long playlistId)
        {
            return afcClient.VB(playlistId) == 0;
        }

        public static bool AddToPlaylist(YQF afcClient, long playlistId, long trackId)
        {
            return afcClient.WB(playlistId, trackId) == 0;
        }

        public static bool RemoveFromPlaylist(YQF afcClient, long playlistId, long trackId)
        {
            return afcClient.XB(playlistId, trackId) == 0;
        }

        public static bool SetTrackTitle(YQF afcClient, APF track)
        {
            // Writes the title under field 1 in cluster ARF.I regardless of the track's media
            // kind.
            return afcClient.KB(track.TB, ARF.I, 1, track.Title) == 0;
        }

        public static bool SetTrackString(YQF afcClient, long trackId, int mediaKind, FRF field, string value)
        {
            // Null becomes an empty string so the client never receives null for a string field.
            if (String.IsNullOrEmpty(value))
            {
                value = string.Empty;
            }
            // Cluster ARF.EB is used only when the category from ToCategory has all of D's bits
            // set, otherwise ARF.I. For example media kind 2048 maps to D and so to EB, while kind
            // 1 maps to A.
            ARF cluster = ((int)ToCategory(mediaKind) & (int)MediaCategoryType.D) != (int)MediaCategoryType.D ? ARF.I : ARF.EB;
            return afcClient.KB(trackId, cluster, (int)field, value) == 0;
        }

        public static bool SetTrackNumber(YQF afcClient, long trackId, int mediaKind, ERF field, long value)
        {
            // Same cluster rule as SetTrackString, so numeric and string fields of one track go to
            // the same cluster.
            ARF cluster = ((int)ToCategory(mediaKind) & (int)MediaCategoryType.D) != (int)MediaCategoryType.D ? ARF.I : ARF.EB;

            return afcClient.LC(trackId, cluster, (int)field, value) == 0;
        }

        /// <summary>
        /// Unlike the APF overload, this one picks the cluster from the media kind, so a track in
        /// the D category gets its title in ARF.EB.
        /// </summary>
        public static bool SetTrackTitle(YQF afcClient, long trackId, int mediaKind, string title)
        {
            ARF cluster = ((int)ToCategory(mediaKind) & (int)MediaCategoryType.D) != (int)MediaCategoryType.D ? ARF.I : ARF.EB;

            return afcClient.KB(trackId, cluster, 1, title) == 0;
        }

        public static bool SetPlaylistName(YQF afcClient, long playlistId, string name)
        {
            return afcClient.RB(playlistId, name) == 0;
        }

        public static bool RemoveTrack(YQF afcClient, long trackId)
        {
            // Always removes from cluster ARF.I; callers with a D-category track need the overload
            // that takes a category.
            ARF cluster = ARF.I;
            return afcClient.MB(trackId, cluster) == 0;
        }

        public static bool RemoveTrack(YQF afcClient, long trackId, MediaCategoryType category)
        {
            // Here the category is compared for equality, not by bits, so only exactly D selects
            // ARF.EB.
            ARF cluster = category != MediaCategoryType.D ? ARF.I : ARF.EB;
            return afcClient.MB(trackId, cluster) == 0;
        }

        public static bool RemoveFromMasterPlaylist(YQF afcClient, long trackId)
        {
            long seek;
            // The status of the master folder lookup is not checked; whatever id it writes to seek
            // is used for the removal.
            int i = afcClient.NB(out seek);
            return afcClient.XB(seek, trackId) == 0;
        }

        public static bool AddToMasterPlaylist(YQF afcClient, long trackId)
        {
            long seek;
            // As in RemoveFromMasterPlaylist, only the add call's status decides the result.
            int i = afcClient.NB(out seek);
            return afcClient.WB(seek, trackId) == 0;
        }

        /// <summary>
        /// Converts each pair of hex digits into one byte, so "0aFF" gives { 0x0A, 0xFF }. An
        /// odd-length string drops its last character, and a non-hex pair makes Convert.ToByte
        /// throw FormatException.
        /// </summary>
        private static byte[] HexToBytes(string hex)
        {
            byte[] array = new byte[hex.Length / 2];
            int num = 0;
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = Convert.ToByte(hex.Substring(num, 2), 16);
                num += 2;
            }
            return array;
        }

        /// <summary>
        /// Only categories G and E have a special folder kind, 11 and 34 respectively; every other
        /// category returns false with kind 0.
        /// </summary>
        private static bool TryGetSpecialPlaylistKind(MediaCategoryType category, out int kind)
        {
            kind = 0;
            bool result = false;
            if (category == MediaCategoryType.G)
            {
                kind = 11;
                result = true;
            }
            else if (category == MediaCategoryType.E)
            {
                kind = 34;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Creates the track entry, then writes each tag. Artwork count above zero sets the height
        /// argument to 1. Database versions 16 to 18 convert dates with YNK.HB, others with YNK.EB.
        /// The result is true whatever status the client returns.
        /// </summary>
        public static bool AddTrack(YQF afcClient, APF track, MediaCategoryType category, int artworkId, int artworkCount, int databaseVersion)
        {
            int height = 0;
            if (artworkCount > 0)
            {
                height = 1;
            }
            bool flag = false;
            if (databaseVersion >= 16 && databaseVersion <= 18)
            {
                flag = true;
            }
            // The type code is built from the extension with its dots trimmed, upper-cased and
            // reversed, so ".mp3" becomes "3PM", appended to the VZF.I(439) string before
            // ToFourCC. Only ".m4v" files set the 256 flag.
            string extension = Path.GetExtension(track.LB).ToLower();
            char[] typeChars = extension.Trim(new char[]
            {
                '.'
            }).ToUpper().ToCharArray();
            Array.Reverse(typeChars);
            int fType = (int)ToFourCC(VZF.I(439) + new string(typeChars));
            int flag2 = (!extension.ToLower().Contains("m4v")) ? 0 : 256;
            ARF cluster = ARF.I;
            if (!flag)
            {
                // The fifteenth argument is 1 only when bit 2 of the track's media type is set,
                // and the track kind comes from GetTrackKind using both the media type and the
                // category.
                int result2 = afcClient.JB(track.TB, cluster, fType, flag2, (int)YNK.EB(DateTime.Now), (int)track.FK, (int)track.PM, track.YCB, track.WM, track.XCB, track.VCB, (int)YNK.EB(track.RB), height, 0, (((int)track.PB & 2) != 2) ? 0 : 1, (int)GetTrackKind(track.PB, category), (int)YNK.EB(track.PCB), artworkId, artworkCount);
            }
            else
            {
                int result2 = afcClient.JB(track.TB, cluster, fType, flag2, (int)YNK.HB(DateTime.Now), (int)track.FK, (int)track.PM, track.YCB, track.WM, track.XCB, track.VCB, (int)YNK.HB(track.RB), height, 0, (((int)track.PB & 2) != 2) ? 0 : 1, (int)GetTrackKind(track.PB, category), (int)YNK.HB(track.PCB), artworkId, artworkCount);
            }
            // Title is always written; the optional tags that follow are written only when
            // non-empty, so an empty value leaves that field untouched on the device.
            int result = afcClient.LB(track.TB, cluster, 1, track.Title);
            if (!string.IsNullOrEmpty(track.SM))
            {
                int result3 = afcClient.LB(track.TB, cluster, 4, track.SM);
            }
            if (!string.IsNullOrEmpty(track.BDB))
            {
                result = afcClient.LB(track.TB, cluster, 22, track.BDB);
            }
            if (!string.IsNullOrEmpty(track.CDB))
            {
                result = afcClient.LB(track.TB, cluster, 12, track.CDB);
            }
            if (!string.IsNullOrEmpty(track.TM))
            {
                result = afcClient.LB(track.TB, cluster, 3, track.TM);
            }
            if (!string.IsNullOrEmpty(track.UM))
            {
                result = afcClient.LB(track.TB, cluster, 5, track.UM);
            }
            if (!string.IsNullOrEmpty(track.CT))
            {
                result = afcClient.LB(track.TB, cluster, 18, track.CT);
            }
            // GetMimeType receives the extension with its dot and strips it itself; an unknown
            // extension writes an empty string.
            result = afcClient.LB(track.TB, cluster, 6, GetMimeType(extension));
            // Path separators become colons, so "/Music/a.mp3" is stored as ":Music:a.mp3".
            result = afcClient.LB(track.TB, cluster, 2, track.LB.Replace('/', ':'));
            return true;
        }

        /// <summary>
        /// Tag status codes are ignored. Returns false when the track cannot be created.
        /// </summary>
        public static bool AddTrack(YQF afcClient, APF.MediaRecord record, MediaCategoryType category)
        {
            // Builds the type code and m4v flag the same way as the APF overload, so both
            // overloads give the same code for the same extension.
            string extension = Path.GetExtension(record.Path).ToLower();
            char[] typeChars = extension.Trim(new char[]
            {
                '.'
            }).ToUpper().ToCharArray();
            Array.Reverse(typeChars);
            int fType = (int)ToFourCC(VZF.I(439) + new string(typeChars));
            int flag2 = (!extension.ToLower().Contains("m4v")) ? 0 : 256;
            // The cluster follows the record's own category by bits, while the category argument
            // only feeds GetTrackKind.
            ARF cluster = ((int)record.Category & (int)MediaCategoryType.D) != (int)MediaCategoryType.D ? ARF.I : ARF.EB;
            // Duration is in seconds and is sent in milliseconds, so 215.5 becomes 215500. A
            // bitrate above 1000 is divided by 1000, so 320000 becomes 320 while 256 and 1000 pass
            // unchanged. Both artwork arguments are 0 and dates always go through YNK.HB.
            int result2 = afcClient.JB(record.SyncId, cluster, fType, flag2, (int)YNK.HB(DateTime.Now), (int)record.FileSize, (int)(record.Duration * 1000.0), record.TrackNumber, record.Year, (record.Bitrate <= 1000) ? record.Bitrate : (record.Bitrate / 1000), record.SampleRate, (int)YNK.HB(record.AddedTime),
                0, 0, (((int)record.MediaType & 2) != 2) ? 0 : 1, (int)GetTrackKind(record.MediaType, category), (int)YNK.HB(record.ReleasedDate), 0, 0);
            if (result2 != 0)
            {
                return false;
            }
            int result = afcClient.LB(record.SyncId, cluster, 1, record.Title);
            if (!string.IsNullOrEmpty(record.Artist))
            {
                int result3 = afcClient.LB(record.SyncId, cluster, 4, record.Artist);
            }
            if (!string.IsNullOrEmpty(record.AlbumArtist))
            {
                result = afcClient.LB(record.SyncId, cluster, 22, record.AlbumArtist);
            }
            if (!string.IsNullOrEmpty(record.Composer))
            {
                result = afcClient.LB(record.SyncId, cluster, 12, record.Composer);
            }
            if (!string.IsNullOrEmpty(record.Album))
            {
                result = afcClient.LB(record.SyncId, cluster, 3, record.Album);
            }
            if (!string.IsNullOrEmpty(record.Genre))
            {
                result = afcClient.LB(record.SyncId, cluster, 5, record.Genre);
            }
            result = afcClient.LB(record.SyncId, cluster, 6, GetMimeType(extension));
            result = afcClient.LB(record.SyncId, cluster, 2, record.Path.Replace('/', ':'));
            return true;
        }

        /// <summary>
        /// The call's status is ignored; the count is whatever the client wrote, 0 if it wrote
        /// nothing new.
        /// </summary>
        public static int GetPlaylistTrackCount(long playlistId, YQF afcClient)
        {
            int result = 0;
            int i = afcClient.SB(playlistId, out result);
            return result;
        }

        /// <summary>
        /// The master folder lookup's result is not checked; the folder data is written to whatever
        /// id it produced and the client's status is returned unchanged.
        /// </summary>
        public static int SetFolderData(YQF afcClient, int kind, byte[] data)
        {
            int result = -1;
            long num;
            bool flag = GetMasterFolder(afcClient, out num);
            result = afcClient.GC(num, kind, data);
            return result;
        }

        /// <summary>
        /// Always returns 0; callers can rely only on the id written to trackId.
        /// </summary>
        public static int GetPlaylistTrack(long playlistId, int index, YQF afcClient, out long trackId)
        {
            afcClient.TB(playlistId, index, out trackId);
            return 0;
        }

        /// <summary>
        /// True when the first value reported for the folder is non-zero; the query's own status is
        /// not checked, so a failed query can still report true or false from whatever was written.
        /// </summary>
        public static bool IsFolderMarked(YQF afcClient, long folderId)
        {
            bool result = false;
            long num = 0L;
            int num2 = 0;
            int num3 = 0;
            string linktarget = string.Empty;
            int result2 = afcClient.QB(folderId, out num3, out num2, out num2, out num2, out num, out num2, out num2, out num2, out num2, ref linktarget, out num2, out num2);
            if (num3 != 0)
            {
                result = true;
            }
            return result;
        }

        public static bool GetMasterFolder(YQF afcClient, out long folderId)
        {
            return afcClient.NB(out folderId) == 0;
        }

        /// <summary>
        /// Looks up the master folder and returns the string the folder query writes into
        /// linktarget, starting from an empty string; neither status is checked.
        /// </summary>
        public static string GetMasterFolderName(YQF afcClient)
        {
            string linktarget = string.Empty;
            long seek;
            long num2;
            int num;
            int result = afcClient.NB(out seek);
            afcClient.QB(seek, out num, out num, out num, out num, out num2, out num, out num, out num, out num, ref linktarget, out num, out num);
            return linktarget;
        }

        /// <summary>
        /// Reads the playlist's entry count, clamps a negative count to zero, then fetches each
        /// entry by index into an array of that size. Per-entry statuses are ignored, so a failed
        /// fetch stores 0, and the method always returns 0.
        /// </summary>
        public static int GetPlaylistTracks(long playlistId, YQF afcClient, out long[] trackIds, out int count)
        {
            int result = 0;
            int num = afcClient.SB(playlistId, out result);
            if (result < 0)
            {
                result = 0;
            }
            count = result;
            trackIds = new long[result];
            int num2 = 0;
            long num3 = 0L;
            num2 = 0;
            while (num2 < result)
            {
                num3 = 0L;
                int num4 = afcClient.TB(playlistId, num2, out num3);
                trackIds[num2] = num3;
                num2++;
            }
            return 0;
        }

        /// <summary>
        /// Collects folder ids in index order; any non-zero status, for the count or for one index,
        /// throws InvalidOperationException and no partial list is returned.
        /// </summary>
        public static long[] GetFolderIds(YQF afcClient)
        {
            List<long> folders = new List<long>();
            int num;
            if (afcClient.OB(out num) == 0)
            {
                for (int i = 0; i < num; i++)
                {
                    long item;
                    if (afcClient.PB(i, out item) != 0)
                    {
                        throw new InvalidOperationException("Cannot get iPod's folders");
                    }
                    folders.Add(item);
                }
            }
            else
            {
                throw new InvalidOperationException("Cannot get iPod's folders");
            }
            return folders.ToArray();
        }

        /// <summary>
        /// Same all-or-nothing rule as GetFolderIds, for the entries of one folder; ClearPlaylist
        /// and RemoveTrackFromAllPlaylists depend on it and let the exception reach their callers.
        /// </summary>
        public static long[] GetFolderTrackIds(YQF afcClient, long folderId)
        {
            List<long> list = new List<long>();
            int num;
            if (afcClient.SB(folderId, out num) != 0)
            {
                throw new InvalidOperationException("Cannot get iPod's files in folder");
            }
            for (int i = 0; i < num; i++)
            {
                long item;
                if (afcClient.TB(folderId, i, out item) != 0)
                {
                    throw new InvalidOperationException("Cannot get iPod's files in folder");
                }
                list.Add(item);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns true for any record whose category has a special kind, whether or not a folder
        /// had to be created. When no folder of that kind exists, FindFolderByKind supplies an
        /// unused id and a folder titled "Master" for kind 11 or "Podcast" for kind 34 is created
        /// under it.
        /// </summary>
        public static bool EnsureSpecialPlaylist(YQF afcClient, YPF library, APF.MediaRecord record)
        {
            bool result = false;
            long num;
            int category;
            bool flag = TryGetSpecialPlaylistKind(record.Category, out category);
            if (flag)
            {
                result = true;
                bool flag2 = FindFolderByKind(afcClient, category, out num);
                if (!flag2)
                {
                    string stitle = string.Empty;
                    if (category == 11)
                    {
                        stitle = "Master";
                    }
                    else if (category == 34)
                    {
                        stitle = "Podcast";
                    }
                    DateTime dateTime = DateTime.Now;
                    // The fifth argument is 1 only for kind 11, mirroring WritePlaylist's rule for
                    // ZPF.GB; the creation status is not checked.
                    int result2 = afcClient.UB(num, 0, 0, 24, (category != 11) ? 0 : 1, 0, 0L, 0, category, 0, (int)YNK.HB(dateTime), stitle);
                }
            }
            return result;
        }

        /// <summary>
        /// The result is first initialised through DDG.I; a zero track id returns that initialised
        /// value without calling the client, and an exception from the client is logged and also
        /// returns the value as it stands.
        /// </summary>
        public static VQF GetTrackInfo(YQF afcClient, long trackId)
        {
            VQF result = default;
            DDG.I(ref result);
            if (trackId != 0L)
            {
                try
                {
                    int num = afcClient.JC(trackId, out result);
                    return result;
                }
                catch (Exception ex)
                {
                    VPK.I("Cannot get the information of the file: " + ex.Message, UPK.Z);
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null only for a null client. Any exception while reading is logged and the
        /// playlists gathered before it are returned, so a partial list is possible.
        /// </summary>
        public static List<JXF.IXF> GetPlaylists(YQF afcClient)
        {
            if (afcClient == null)
            {
                VPK.I("Please use GetAfcClient to build the instance.", UPK.Z);
                return null;
            }
            List<JXF.IXF> list = new List<JXF.IXF>();
            try
            {
                int num = GetPlaylistCount(afcClient);
                int num2 = 0;
                for (num2 = 0; num2 < num; num2++)
                {
                    UQF uQF = new UQF(0);
                    DRF.I(num2, afcClient, out uQF);
                    bool flag = false;
                    string text = string.Empty;
                    // Only when HB is 1 is the extra hex string fetched; it is decoded into aev by
                    // HexToBytes, so a malformed string raises an exception that ends the loop.
                    if (uQF.HB == 1)
                    {
                        flag = true;
                        int num3 = afcClient.HC(uQF.I, uQF.HB, out text);
                    }
                    DateTime a = YNK.CB((double)uQF.CB);
                    // JB and KB are both set from pi being 1, so a playlist read here has the two
                    // flags equal.
                    JXF.IXF item = new JXF.IXF
                    {
                        I = uQF.I,
                        aeu = uQF.pk,
                        aez = a,
                        EB = flag,
                        JB = (uQF.pi == 1),
                        afc = (ZPF)uQF.DB,
                        KB = (uQF.pi == 1)
                    };
                    if (!string.IsNullOrEmpty(text))
                    {
                        item.aev = HexToBytes(text);
                    }
                    list.Add(item);
                }
            }
            catch (Exception ex)
            {
                VPK.I("Cannot get the all of files from iPod. " + ex.Message, UPK.Z);
            }
            return list;
        }

        /// <summary>
        /// Requires the master folder to exist; then CleanTracks removes device tracks unknown to
        /// the library and returns the ids kept. Library records whose Id and SyncId are both
        /// absent from that list are added and linked into the master folder. Device playlists are
        /// reconciled with the library's list, and each library playlist is saved and refilled. Any
        /// exception is logged and gives false.
        /// </summary>
        public static bool SyncLibrary(YQF afcClient, YPF library)
        {
            long seek;
            bool result;
            try
            {
                if (!GetMasterFolder(afcClient, out seek))
                {
                    result = false;
                }
                else
                {
                    List<long> list = CleanTracks(afcClient, library);
                    ICollection<APF.MediaRecord> collection = library.Z(MediaCategoryType.I);
                    using (IEnumerator<APF.MediaRecord> enumerator = collection.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            APF.MediaRecord aPF = enumerator.Current;
                            // A record counts as present when either its Id or its SyncId is in
                            // the kept list, because CleanTracks stores the library Id of each
                            // matched record.
                            if (!list.Contains(aPF.Id) && !list.Contains(aPF.SyncId))
                            {
                                if (!AddTrack(afcClient, aPF, aPF.Category))
                                {
                                    throw new InvalidOperationException("Cannot update the operation for the library database");
                                }
                                if (!AddToMasterPlaylist(afcClient, aPF.SyncId))
                                {
                                    throw new InvalidOperationException("Cannot update the operation for the library database");
                                }
                                if (aPF.Category == MediaCategoryType.E || aPF.Category == MediaCategoryType.G)
                                {
                                    bool flag = EnsureSpecialPlaylist(afcClient, library, aPF);
                                }
                            }
                        }
                    }
                    bool flag2 = false;
                    bool flag3 = false;
                    List<JXF.IXF> list2 = GetPlaylists(afcClient);
                    ICollection<JXF.IXF> collection2 = library.AB();
                    bool flag4 = false;
                    // Device playlists with JB set are left alone. Any other that the library's
                    // list lacks is deleted, except kinds JB, GB and AB, which are added to the
                    // library's list so the next loop saves and refills them.
                    foreach (JXF.IXF current3 in list2)
                    {
                        if (!current3.JB)
                        {
                            flag4 = false;
                            using (IEnumerator<JXF.IXF> enumerator3 = collection2.GetEnumerator())
                            {
                                JXF.IXF current4;
                                while (enumerator3.MoveNext())
                                {
                                    current4 = enumerator3.Current;
                                    if (current3.I == current4.I)
                                    {
                                        flag4 = true;
                                        break;
                                    }
                                }
                            }
                            if (!flag4)
                            {
                                if (current3.afc != ZPF.JB && current3.afc != ZPF.GB && current3.afc != ZPF.AB)
                                {
                                    afcClient.VB(current3.I);
                                }
                                else
                                {
                                    collection2.Add(current3);
                                }
                            }
                        }
                    }
                    // Only the first playlist of kind JB and the first of kind GB are processed;
                    // later ones of those kinds are skipped. Other kinds are processed unless KB
                    // is set.
                    foreach (JXF.IXF current5 in collection2)
                    {
                        long seek2 = (long)current5.I;
                        ZPF category = current5.afc;
                        switch (category)
                        {
                            case ZPF.JB:
                                {
                                    if (!flag2)
                                    {
                                        flag2 = true;
                                        SavePlaylist(afcClient, current5, seek2);
                                        SyncPlaylistTracks(afcClient, library, current5);
                                    }
                                    break;
                                }
                            case ZPF.GB:
                                {
                                    if (!flag3)
                                    {
                                        flag3 = true;
                                        SavePlaylist(afcClient, current5, seek2);
                                        SyncPlaylistTracks(afcClient, library, current5);
                                    }
                                    break;
                                }
                            default:
                                {
                                    if (!current5.KB)
                                    {
                                        SavePlaylist(afcClient, current5, seek2);
                                        SyncPlaylistTracks(afcClient, library, current5);
                                    }
                                    break;
                                }
                        }
                    }
                    result = true;
                }
            }
            catch (Exception ex)
            {
                VPK.Z("", ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Each branch clears the device playlist before adding entries, so its final contents
        /// match the library. Kind JB is filled with category E records and kind GB with category
        /// G; any other kind is refilled only when KB and EB are false and the kind value is 0,
        /// using the ids the library lists for that playlist.
        /// </summary>
        private static void SyncPlaylistTracks(YQF afcClient, YPF library, JXF.IXF playlist)
        {
            ZPF category = playlist.afc;
            switch (category)
            {
                case ZPF.JB:
                    {
                        ClearPlaylist(afcClient, playlist.I);
                        using (IEnumerator<APF.MediaRecord> enumerator = library.Z(MediaCategoryType.E).GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                APF.MediaRecord current = enumerator.Current;
                                bool flag = AddToPlaylist(afcClient, playlist.I, current.Id);
                            }
                        }
                        break;
                    }
                case ZPF.GB:
                    {
                        ClearPlaylist(afcClient, playlist.I);
                        using (IEnumerator<APF.MediaRecord> enumerator3 = library.Z(MediaCategoryType.G).GetEnumerator())
                        {
                            while (enumerator3.MoveNext())
                            {
                                APF.MediaRecord current3 = enumerator3.Current;
                                bool flag3 = AddToPlaylist(afcClient, playlist.I, current3.Id);
                            }
                        }
                        break;
                    }
                default:
                    {
                        if (!playlist.KB && playlist.afc == 0 && !playlist.EB)
                        {
                            ICollection<long> collection = library.BB(playlist.I);
                            ClearPlaylist(afcClient, playlist.I);
                            using (IEnumerator<long> enumerator2 = collection.GetEnumerator())
                            {
                                while (enumerator2.MoveNext())
                                {
                                    long current2 = enumerator2.Current;
                                    bool flag2 = AddToPlaylist(afcClient, playlist.I, current2);
                                }
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// The entries are read into an array before any removal, so removing them cannot disturb
        /// the indexes being read. A failed removal is logged and the loop continues; a failed read
        /// throws from GetFolderTrackIds.
        /// </summary>
        private static void ClearPlaylist(YQF afcClient, long playlistId)
        {
            long seek;
            long[] array = GetFolderTrackIds(afcClient, playlistId);
            for (int i = 0; i < array.Length; i++)
            {
                seek = array[i];
                if (!RemoveFromPlaylist(afcClient, playlistId, seek))
                {
                    VPK.I("Cannot remove the all of files", UPK.Z);
                }
            }
        }

        /// <summary>
        /// An existing folder is only renamed, and only when its current name differs from the
        /// playlist's. A missing folder is created with the playlist's kind and converted date.
        /// Failures are logged rather than thrown.
        /// </summary>
        private static void SavePlaylist(YQF afcClient, JXF.IXF playlist, long playlistId)
        {
            if (FolderExists(afcClient, playlistId))
            {
                long file_size = 0L;
                int num = 0;
                int num2 = 0;
                string input = string.Empty;
                string linktarget = string.Empty;
                if (afcClient.QB(playlistId, out num2, out num, out num, out num, out file_size, out num, out num, out num, out num, ref linktarget, out num, out num) == 0)
                {
                    if (!string.Equals(playlist.aeu, linktarget))
                    {
                        bool flag = SetPlaylistName(afcClient, playlistId, playlist.aeu);
                    }
                }
                else
                {
                    VPK.I("Cannot get the information of the file", UPK.Z);
                }
            }
            else if (afcClient.UB(playlistId, 0, 0, 0, (playlist.afc != ZPF.GB) ? 0 : 1, 0, 0L, 0, (int)playlist.afc, 0, (int)YNK.HB(playlist.aez), playlist.aeu) != 0)
            {
                VPK.I("Cannot get the information of the file", UPK.Z);
            }
        }

        /// <summary>
        /// Deletes every folder that the folders collection cannot find by id, except the master
        /// folder; failed deletions are logged and the rest continue.
        /// </summary>
        private static void RemoveOrphanFolders(YQF afcClient, XPF folders)
        {
            long num = 0L;
            bool folderIpodControl_ = GetMasterFolder(afcClient, out num);
            long[] array = GetFolderIds(afcClient);
            for (int i = 0; i < array.Length; i++)
            {
                long num2 = array[i];
                if (folders.EB(num2) == null)
                {
                    if (num != num2)
                    {
                        if (afcClient.VB(num2) != 0)
                        {
                            VPK.I("Cannot remove the folderIpodControl_", UPK.Z);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the device tracks from the last index to the first, so removing a track does not
        /// shift the indexes still to be visited. A track unknown to the library is taken out of
        /// every playlist and then removed; a known one keeps its library Id in the returned list
        /// and is retitled when needed. Any failing status throws InvalidOperationException.
        /// </summary>
        private static List<long> CleanTracks(YQF afcClient, YPF library)
        {
            List<long> list = new List<long>();
            int num = afcClient.CC();
            for (int i = num - 1; i >= 0; i--)
            {
                VQF vQF;
                string filename = null;
                if (afcClient.EC(i, out vQF, out filename) == 0)
                {
                    APF.MediaRecord mediaRecord = library.I(vQF.I);
                    if (mediaRecord == null)
                    {
                        RemoveTrackFromAllPlaylists(afcClient, vQF);
                        MediaCategoryType cluster = ToCategory((int)vQF.GB);
                        if (!RemoveTrack(afcClient, vQF.I, cluster))
                        {
                            throw new InvalidOperationException("Cannot remove the .'files without title");
                        }
                    }
                    else
                    {
                        list.Add(mediaRecord.Id);
                        // Only the text before the first ", " is compared with the title, so a
                        // name "Song, Artist" is compared as "Song".
                        string[] list2 = filename.Split(new string[]
                        {
                            ", "
                        }, StringSplitOptions.None);
                        if (list2.Length > 0)
                        {
                            string text = list2[0];
                            if (!string.Equals(mediaRecord.Title, text))
                            {
                                if (!SetTrackTitle(afcClient, vQF.I, (int)vQF.GB, mediaRecord.Title))
                                {
                                    throw new InvalidOperationException("Cannot remove the .'files with different titles");
                                }
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException("Cannot remove the .'files with different titles");
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException("Cannot get the information of the files wtihout title");
                }
            }
            return list;
        }

        /// <summary>
        /// Scans the entries of every folder and removes the track each time its id is found;
        /// removal failures are logged, while a failed read throws from GetFolderIds or
        /// GetFolderTrackIds.
        /// </summary>
        private static void RemoveTrackFromAllPlaylists(YQF afcClient, VQF track)
        {
            long num;
            long[] array = GetFolderIds(afcClient);
            for (int i = 0; i < array.Length; i++)
            {
                num = array[i];
                long[] array2 = GetFolderTrackIds(afcClient, num);
                for (int j = 0; j < array2.Length; j++)
                {
                    long seek = array2[j];
                    if (seek == track.I)
                    {
                        if (afcClient.XB(num, track.I) != 0)
                        {
                            VPK.I(" Cannot remove the all of files without title", UPK.Z);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the client's status; folderId is set to 0 first so it has a value even if the
        /// call writes nothing.
        /// </summary>
        public static int GetParentFolder(YQF afcClient, long trackId, out long folderId)
        {
            folderId = 0L;
            return afcClient.FC(trackId, out folderId);
        }

        /// <summary>
        /// The count query's status is ignored and the reported count is returned as is.
        /// </summary>
        public static int GetPlaylistCount(YQF afcClient)
        {
            int items = 0;
            int i = afcClient.OB(out items);
            return items;
        }

        public static int GetTrackCount(YQF afcClient)
        {
            int result = 0;
            result = afcClient.CC();
            return result;
        }

        public static int GetTrackEntry(YQF afcClient, int index)
        {
            int result = 0;
            result = afcClient.AC(index);
            return result;
        }

        /// <summary>
        /// Maps a category to a track kind. Categories G and E split on whether the media type
        /// equals MediaType.C, giving BB or AB and EB or DB respectively. Category A and any
        /// unlisted category give GRF.I.
        /// </summary>
        private static GRF GetTrackKind(ZALRELIN.Device.MediaType type, MediaCategoryType category)
        {
            switch (category)
            {
                case MediaCategoryType.A:
                    {
                        return GRF.I;
                    }
                case MediaCategoryType.C:
                    {
                        return GRF.Z;
                    }
                case MediaCategoryType.G:
                    {
                        if ((int)type == (int)ZALRELIN.Device.MediaType.C)
                        {
                            return GRF.BB;
                        }
                        return GRF.AB;
                    }
                case MediaCategoryType.F:
                    {
                        return GRF.FB;
                    }
                case MediaCategoryType.J:
                    {
                        return GRF.GB;
                    }
                case MediaCategoryType.H:
                    {
                        return GRF.HB;
                    }
                case MediaCategoryType.K:
                    {
                        return GRF.IB;
                    }
                case MediaCategoryType.L:
                    {
                        return GRF.JB;
                    }
                case MediaCategoryType.D:
                    {
                        return GRF.CB;
                    }
                case MediaCategoryType.E:
                    {
                        if ((int)type == (int)ZALRELIN.Device.MediaType.C)
                        {
                            return GRF.EB;
                        }
                        return GRF.DB;
                    }
                default:
                    return GRF.I;
            }
        }

        private static uint ToFourCC(string code)
        {
            return UAN.I(code);
        }

        /// <summary>
        /// The extension is looked up without its leading dot, which is removed when present. An
        /// unknown extension returns an empty string.
        /// </summary>
        public static string GetMimeType(string extension)
        {
            // ToLower makes the lookup case-insensitive and TrimStart removes every leading dot,
            // so "..MP3" is looked up as "mp3". A null extension throws at ToLower.
            string text = extension.ToLower().TrimStart('.');
            if (text != null)
            {
                if (mimeTypeIndex is null)
                {
                    // Several extensions share a case number, so ".mp3", ".m4a", ".m4p" and ".mp4"
                    // all give "audio/x-mpeg", and ".wav", ".aif" and ".aiff" all give
                    // "audio/x-wav".
                    Dictionary<string, int> dictionary = new Dictionary<string, int>(12);
                    dictionary.Add("mp3", 0);
                    dictionary.Add("m4a", 0);
                    dictionary.Add("m4p", 0);
                    dictionary.Add("mp4", 0);
                    dictionary.Add("wav", 1);
                    dictionary.Add("aif", 1);
                    dictionary.Add("aiff", 1);
                    dictionary.Add("ipod", 2);
                    dictionary.Add("m4v", 3);
                    dictionary.Add("mov", 4);
                    dictionary.Add("m2t", 5);
                    dictionary.Add("ts", 6);
                    mimeTypeIndex = dictionary;
                }
                int num;
                if (mimeTypeIndex.TryGetValue(text, out num))
                {
                    switch (num)
                    {
                        case 0:
                            return "audio/x-mpeg";
                        case 1:
                            return "audio/x-wav";
                        case 2:
                            return "audio/mp4";
                        case 3:
                            return "video/mp4";
                        case 4:
                            return "video/quicktime";
                        case 5:
                            return "m2ts";
                        case 6:
                            return "vts";
                    }
                }
            }
            VPK.I("Unkown file type: " + extension, UPK.Z);
            return string.Empty;
        }

        /// <summary>
        /// Reads the whole file into memory and hands it to a new client in one call. modeFlag 1
        /// selects ZQF.I and any other value ZQF.Z. A missing file is logged and gives false, and
        /// any exception while reading or importing is logged and also gives false.
        /// </summary>
        public static bool ImportDatabaseFile(string filePath, int modeFlag, int kind)
        {
            bool result = true;
            if (File.Exists(filePath))
            {
                ZQF mode = ZQF.Z;
                if (modeFlag == 1)
                {
                    mode = ZQF.I;
                }
                try
                {
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
                    {
                        byte[] array = new byte[fileStream.Length];
                        int num = fileStream.Read(array, 0, (int)fileStream.Length);
                        YQF afcClient = CreateAfcClient();
                        result = (afcClient.AB(array, (int)fileStream.Length, mode, kind) == 0);
                        fileStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    result = false;
                    VPK.I(ex);
                }
            }
            else
            {
                result = false;
                VPK.I(string.Format("File {0} is not FQND", filePath), UPK.Z);
            }
            return result;
        }

        /// <summary>
        /// Opens a library for the device, adds every category B track, writes the playlists, then
        /// exports the database into the stream opened at databasePath. Returns null when the
        /// library cannot be opened and throws InvalidOperationException when a track, playlist or
        /// export fails. On success the open client is returned for further calls, and
        /// ReleaseAfcClient is the way to let it go.
        /// </summary>
        public static YQF BuildLibrary(YPF library, XYE device, string databasePath)
        {
            YQF yQF = BDG.I;
            if (OpenLibrary(device.I.I.Major, device.I.Z, device.I.EB, device.I, out yQF))
            {
                ICollection<APF.MediaRecord> collection = library.Z(MediaCategoryType.B);
                ICollection<JXF.IXF> collection2 = library.AB();
                foreach (APF.MediaRecord current in collection)
                {
                    if (!AddTrack(yQF, current, current.Category))
                    {
                        throw new InvalidOperationException("Cannot update the operation for the library database");
                    }
                }
                // Only the first playlist with JB set is handled here: an existing master folder
                // is removed first, then the playlist is written and filled with all category B
                // records.
                foreach (JXF.IXF current3 in collection2)
                {
                    if (current3.JB)
                    {
                        if (GetMasterFolder(yQF, out long num))
                        {
                            RemovePlaylist(yQF, num);
                        }
                        SavePlaylistWithTracks(yQF, current3, collection);
                        break;
                    }
                }
                bool flag = false;
                bool flag2 = false;
                // As in SyncLibrary, only the first playlist of kind JB and of kind GB is written,
                // filled from categories E and G. Other kinds are written unless KB is set and
                // filled with the library's ids for them, ignoring each add's status.
                foreach (JXF.IXF current5 in collection2)
                {
                    ZPF category = current5.afc;
                    switch (category)
                    {
                        case ZPF.JB:
                            {
                                if (!flag2)
                                {
                                    flag2 = true;
                                    SavePlaylistWithTracks(yQF, current5, library.Z(MediaCategoryType.E));
                                }
                                break;
                            }
                        case ZPF.GB:
                            {
                                if (!flag)
                                {
                                    flag = true;
                                    SavePlaylistWithTracks(yQF, current5, library.Z(MediaCategoryType.G));
                                }
                                break;
                            }
                        default:
                            {
                                if (!current5.KB)
                                {
                                    if (!WritePlaylist(yQF, current5))
                                    {
                                        throw new InvalidOperationException("Cannot update the operation for the library database");
                                    }
                                    foreach (long current6 in library.BB(current5.I))
                                    {
                                        bool flag3 = AddToPlaylist(yQF, current5.I, current6);
                                    }
                                }
                                break;
                            }
                    }
                }

                // The export writes into the stream before it is disposed, so the data is complete
                // once this block ends without an exception.
                using (Stream stream = device.I.DB(databasePath, IYE.Z))
                {
                    bool v = ExportDatabase(yQF, device.I.Z, device.I, stream);
                    if (!v)
                    {
                        throw new InvalidOperationException("Cannot update the operation for the library database");
                    }
                }
                return yQF;
            }
            return null;
        }

        /// <summary>
        /// Throws if the playlist cannot be written; the adds that follow never throw on a non-zero
        /// status.
        /// </summary>
        private static void SavePlaylistWithTracks(YQF afcClient, JXF.IXF playlist, ICollection<APF.MediaRecord> records)
        {
            if (!WritePlaylist(afcClient, playlist))
            {
                throw new InvalidOperationException("Cannot update the operation for the library database");
            }
            AddTracksToPlaylist(afcClient, playlist.I, records);
        }

        private static void AddTracksToPlaylist(YQF afcClient, long playlistId, ICollection<APF.MediaRecord> records)
        {
            foreach (APF.MediaRecord current in records)
            {
                bool flag = AddToPlaylist(afcClient, playlistId, current.Id);
            }
        }

        /// <summary>
        /// Scans the folders for one whose reported kind equals kind and returns true with its id.
        /// Otherwise it returns false and fills folderId with a new candidate id from IVF.api()
        /// that is not among the scanned ids. Up to three candidates are drawn, 50 ms apart; after
        /// three clashes the last one drawn is used as is.
        /// </summary>
        public static bool FindFolderByKind(YQF afcClient, int kind, out long folderId)
        {
            bool flag = false;
            List<long> list = new List<long>();
            list.Clear();
            folderId = 0L;
            if (afcClient.OB(out int num) == 0)
            {
                string empty = string.Empty;
                for (int i = 0; i < num; i++)
                {
                    long seek;
                    // Only folders whose id could be read join the list that candidate ids are
                    // checked against.
                    if (afcClient.PB(i, out seek) == 0)
                    {
                        list.Add(seek);
                        afcClient.QB(seek, out int @forbuse, out int @forbuse2, out int @forbuse3, out int @forbuse4, out long @forbuse5, out int @forbuse6, out int num2, out int @forbuse7, out int @forbuse8, ref empty, out int @forbuse9, out int @forbuse10);
                        if (num2 == kind)
                        {
                            folderId = seek;
                            return true;
                        }
                    }
                }
            }
            if (!flag)
            {
                DRF.IdMatcher matcher = new DRF.IdMatcher();
                flag = false;
                int num3 = 0;
                matcher.Id = 0L;
                while (num3 < 3)
                {
                    matcher.Id = IVF.api();
                    int num4 = list.FindIndex(matcher.Matches);
                    if (num4 < 0)
                    {
                        break;
                    }
                    Thread.Sleep(50);
                    num3++;
                }
                folderId = matcher.Id;
            }
            return false;
        }

        /// <summary>
        /// The checks run in this order and the first match wins. For example 1 gives A, 3 gives C,
        /// 150 or 8204 gives G, 2500 gives D, 300 gives E, 35 or 700 gives F, and 1500 gives J. Any
        /// other value, such as 0 or 4096, gives (MediaCategoryType)0.
        /// </summary>
        public static MediaCategoryType ToCategory(int mediaKind)
        {
            if (mediaKind == 1)
            {
                return MediaCategoryType.A;
            }
            if (mediaKind == 2 || mediaKind == 3)
            {
                return MediaCategoryType.C;
            }
            if (mediaKind == 12 || mediaKind == 8204 || mediaKind == 8198 || mediaKind == 8196 || (mediaKind >= 128 && mediaKind < 256))
            {
                return MediaCategoryType.G;
            }
            if (mediaKind >= 2048 && mediaKind < 4096)
            {
                return MediaCategoryType.D;
            }
            if (mediaKind == 2097152 || mediaKind == 2097153 || mediaKind == 2097154
                || (mediaKind >= 256 && mediaKind < 512))
            {
                return MediaCategoryType.E;
            }
            if (mediaKind == 35 || (mediaKind >= 512 && mediaKind < 1024))
            {
                return MediaCategoryType.F;
            }
            if (mediaKind >= 1024 && mediaKind < 2048)
            {
                return MediaCategoryType.J;
            }
            return 0;
        }

        /// <summary>
        /// Holds the id that List.FindIndex compares against, so FindFolderByKind can change the id
        /// between attempts and reuse the same predicate.
        /// </summary>
        private sealed class IdMatcher
        {
            internal long Id;

            internal bool Matches(long value)
            {
                return value == this.Id;
            }
        }
    }
}

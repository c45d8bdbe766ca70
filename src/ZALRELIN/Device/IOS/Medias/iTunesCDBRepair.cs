/*
 * Keeps a parsed copy of the device's iTunesCDB media index, reads media and playlist entries from
 * it, and writes it back after applying changes from a media database. The constructor parses the
 * device file once into the write instance and marks the index damaged if that fails. GetMedia and
 * ModifyCDB reparse on demand and fall back to a rebuild through RepairCDB. That rebuild runs only
 * while hasRepairCDB is false, so these callers reset the flag before retrying. itunesCDBRead and
 * itunesCDBWrite may hold the same native instance, which ModifyCDB checks before releasing
 * either.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Medias
{
    /// <summary>
    /// iTunesCDB修复工具类，使用此工具类可修复一些与iTunesCDB相关的问题。如：
    /// 1.当播放列表中无媒体文件 2.构件slip-cue列表 3.有書籍时imput和update文件夹中书籍数量相等
    /// </summary>
    internal class iTunesCDBRepair
    {
        #region const and member

        private const string ITUNESCDB_PATH = "/iTunes_Control/iTunes/iTunesCDB";
        private const string ITUNESCDB_NAME = "iTunesCDB";
        /// <summary>
        /// Local cache of the raw device file, rewritten on every ParseCDB call.
        /// </summary>
        private string localCDBPath;
        private string tempDir;
        /// <summary>
        /// iTunesCdb from iTunesCDB
        /// </summary>
        private Interop.iTunesCDB itunesCDBRead;
        /// <summary>
        /// at all we will repair cdb at most one time
        /// </summary>
        private bool hasRepairCDB;
        /// <summary>
        /// Set when parsing or applying changes fails; cleared only by a successful rebuild.
        /// </summary>
        private bool cdbDamaged;
        private AMDevice device;
        private AFCFileService fileservice;
        private MediaManageBase manager;
        private IMediaDBDict mediaDB;
        /// <summary>
        ///  iTunesCdb from iTunesCDB after write
        /// </summary>
        private Interop.iTunesCDB itunesCDBWrite;
        #endregion

        #region constructor

        /// <summary>
        /// iTunesCDBRepair
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="mediaDB"></param>
        public iTunesCDBRepair(MediaManageBase manager, IMediaDBDict mediaDB)
        {
            this.device = manager.Device.BaseDevice;
            this.fileservice = this.device.FileService;
            this.manager = manager;
            this.mediaDB = mediaDB;
            this.tempDir = Path.Combine(IOSConfig.LocalTempPath, Path.Combine(this.device.UDID, "Media"));
            this.localCDBPath = Path.Combine(this.tempDir, ITUNESCDB_NAME);

            // A failed parse leaves itunesCDBWrite null and marks the index damaged, so later
            // calls try again.
            if (!this.ParseCDB(out this.itunesCDBWrite))
            {
                this.cdbDamaged = true;
            }
        }

        #endregion

        #region public interface

        /// <summary>
        /// RepairCDB
        /// </summary>
        /// <param name="itunescdb"></param>
        /// <returns></returns>
        private bool RepairCDB(out Interop.iTunesCDB itunescdb)
        {
            // The out value stays null unless a rebuild actually runs, so passing a non-null field
            // here would overwrite it with null.
            itunescdb = null;
            // Runs at most once until a caller resets hasRepairCDB, and only while the index is
            // marked damaged.
            if (!this.hasRepairCDB && this.cdbDamaged)
            {
                this.hasRepairCDB = true;
                // The read copy is released before the rebuild because the rebuilt index replaces
                // it; itunesCDBRead is cleared once it has been released.
                Interop.iTunesCDBHelper.DestroyiTunesCDB(this.itunesCDBRead);
                this.itunesCDBRead = null;

                // The index is rebuilt from mediaDB; a null result keeps it marked damaged.
                itunescdb = Interop.iTunesCDBHelper.RepairCDB(this.mediaDB, this.device, ITUNESCDB_PATH);
                this.cdbDamaged = (itunescdb == null);
            }

            return !this.iTunesCDBDamaged;
        }

        private bool ParseCDB(out Interop.iTunesCDB itunesCDB)
        {
            itunesCDB = null;
            // Any exception is logged and reported as false with a null index.
            try
            {
                if (fileservice.FileExists(ITUNESCDB_PATH))
                {
                    using (Stream src = fileservice.OpenRead(ITUNESCDB_PATH))
                    {
                        // The whole device file is read into memory, sized from the source length.
                        using (MemoryStream inStream = new MemoryStream((int)src.Length))
                        {
                            StreamHelper.CopyTo(src, inStream);
                            // Rewound so the same bytes are first saved to the local cache and
                            // then parsed.
                            inStream.Position = 0;

                            //cache
                            using (Stream dest = System.IO.File.Create(this.localCDBPath))
                            {
                                StreamHelper.CopyTo(inStream, dest);
                            }

                            itunesCDB = Interop.iTunesCDBHelper.CreateiTunesCDB();
                            if (itunesCDB != null)
                            {
                                //CDB完整性校验
                                byte[] bytes = inStream.GetBuffer();
                                // Parse returns 0 on success; the real length is passed because
                                // GetBuffer can return a larger buffer than the data.
                                if (itunesCDB.Parse(bytes, (int)inStream.Length, Interop.iTunesCDBVersion.iOS, 1) == 0)
                                {
                                    return true;
                                }

                                // A native instance that fails to parse is released before
                                // returning false.
                                Interop.iTunesCDBHelper.DestroyiTunesCDB(itunesCDB);
                                itunesCDB = null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                itunesCDB = null;
                Loger.Write(e);
            }
            return false;
        }

        /// <summary>
        /// GetMediaLocation
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public string GetMediaLocation(long pid)
        {
            // Returns an empty string when the pid is not found or the path has no usable
            // separator.
            string location = string.Empty;
            Interop.MEDIA media = this.GetMedia(pid);
            if (media.pid != 0)
            {
                // Splits on the last ':' or, if none, the last '/': a:b:song.mp3 gives song.mp3,
                // while a separator at index 0 or at the end gives an empty string.
                int index = media.Path.LastIndexOf(':');
                if (index < 0)
                {
                    index = media.Path.LastIndexOf('/');
                }

                if (index > 0 && index < media.Path.Length - 1)
                {
                    location = media.Path.Substring(index + 1);
                }
            }

            return location;
        }

        /// <summary>
        /// GetMedia
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public Interop.MEDIA GetMedia(long pid)
        {
            // The default MEDIA is returned on failure; GetMediaLocation treats a pid of 0 as not
            // found.
            Interop.MEDIA media = new Interop.MEDIA();
            try
            {
                // Parses lazily and forces one rebuild attempt when parsing fails.
                if (this.itunesCDBWrite == null)
                {
                    if (!this.ParseCDB(out this.itunesCDBWrite))
                    {
                        this.cdbDamaged = true;
                        this.hasRepairCDB = false;
                        this.RepairCDB(out this.itunesCDBWrite);
                    }
                }

                if (this.itunesCDBWrite != null)
                {
                    media = Interop.iTunesCDBHelper.GetCDBMediaByPid(this.itunesCDBWrite, pid);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("GetMedia for cdb failed: ", e);
            }
            return media;
        }

        public List<long> GetPlaylistMedia(long pid)
        {
            // Unlike GetMedia, a parse failure here only marks the index damaged without a
            // rebuild, so the list comes back empty.
            List<long> itemPids = new List<long>();
            int length = 0;
            if (this.itunesCDBWrite == null)
            {
                if (!ParseCDB(out this.itunesCDBWrite))
                {
                    this.cdbDamaged = true;
                    this.hasRepairCDB = false;
                }
            }

            if (this.itunesCDBWrite != null)
            {
                Interop.iTunesCDBHelper.GetPlaylistItemPids(pid, this.itunesCDBWrite, out var items, out length);
                if (length > 0 && items != null)
                {
                    itemPids.AddRange(items);
                }
            }
            return itemPids;
        }

        /// <summary>
        /// ModifyCDB
        /// </summary>
        public void ModifyCDB()
        {
            // Holds the manager read section for the whole parse, change and write, released in
            // finally.
            manager.BeginRead();
            try
            {
                if (this.itunesCDBWrite == null)
                {
                    if (!this.ParseCDB(out this.itunesCDBWrite))
                    {
                        this.cdbDamaged = true;
                        this.hasRepairCDB = false;
                        this.RepairCDB(out this.itunesCDBWrite);
                    }
                }

                if (this.itunesCDBWrite != null)
                {
                    // If applying changes fails, the instance is dropped and rebuilt once, and the
                    // changes are applied again without checking that second result.
                    if (!Interop.iTunesCDBHelper.ModifyCDByDB(this.itunesCDBWrite, this.mediaDB))
                    {
                        // The read alias is cleared first so the instance destroyed next is not
                        // released a second time later.
                        if (this.itunesCDBRead == this.itunesCDBWrite)
                        {
                            this.itunesCDBRead = null;
                        }
                        Interop.iTunesCDBHelper.DestroyiTunesCDB(this.itunesCDBWrite);
                        this.itunesCDBWrite = null;
                        this.cdbDamaged = true;
                        this.hasRepairCDB = false;
                        if (this.RepairCDB(out this.itunesCDBWrite))
                        {
                            Interop.iTunesCDBHelper.ModifyCDByDB(this.itunesCDBWrite, this.mediaDB);
                        }
                    }

                    // The device file is left untouched when the retry repair fails.
                    if (this.itunesCDBWrite == null)
                    {
                        return;
                    }

                    // Serializes the index with the device product type and lowercased UDID and
                    // overwrites the device file.
                    using (Stream outStream = this.fileservice.Create(ITUNESCDB_PATH))
                    {
                        Interop.iTunesCDBHelper.ReadCDBContent(this.itunesCDBWrite, this.device.Info.ProductType, this.device.UDID.ToLower(), outStream);
                    }

                    // The old read instance is released only when it is a different object, then
                    // both fields share the written one.
                    if (this.itunesCDBRead != this.itunesCDBWrite)
                    {
                        Interop.iTunesCDBHelper.DestroyiTunesCDB(this.itunesCDBRead);
                    }
                    this.itunesCDBRead = this.itunesCDBWrite;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown; the read section is still released.
                Loger.WriteLine("FixSmartPlaylist Error: ", e);
            }
            finally
            {
                manager.EndRead();
            }
        }

        #endregion
        /// <summary>
        /// True while the last parse, change or rebuild left the index damaged.
        /// </summary>
        public bool iTunesCDBDamaged { get { return this.cdbDamaged; } }
    }
}

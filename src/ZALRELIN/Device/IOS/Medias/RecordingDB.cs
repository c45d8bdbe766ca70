/*
 * Builds voice-memo media records from a local copy of the device's recordings SQLite database,
 * and clears recordings on the device. The database path is either passed in or derived from the
 * Media temp folder under the device UDID, using the cloud database name from major version 12.
 * GetAllRecordings opens the database through IOSRecordingDB and maps each row to a MediaRecord.
 * It takes size and times from the device file over AFC, and falls back to a composition manifest
 * or a local file. GetItem caches that list by id on first use, and ClearAll empties the database
 * and removes the matching audio files on the device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;
using WUL.Localization;

namespace ZALRELIN.Device.IOS.Medias
{
    internal class RecordingDB : IDisposable
    {
        /// <summary>
        /// Device-relative folder that each record's Path is built under before any fallback
        /// replaces it.
        /// </summary>
        const string DB_DIR = "Recordings/";
        AMDevice device;
        string dbpath;
        System.Version version;
        /// <summary>
        /// Id-keyed cache filled by the first GetItem call and never rebuilt, so later database
        /// changes are not seen through GetItem.
        /// </summary>
        Dictionary<long, PlayableMedia.MediaRecord> itemsDict;

        /// <summary>
        /// Uses the given local database path as is; only the device version is read here.
        /// </summary>
        public RecordingDB(AMDevice device, string dbpath)
        {
            this.device = device;
            this.dbpath = dbpath;
            this.version = device.Info.ProductVersion;
        }

        public RecordingDB(AMDevice device)
        {
            this.device = device;
            this.version = device.Info.ProductVersion;
            // Same Media temp folder under the device UDID that RecordingDBLoadTask downloads
            // into, so both agree on the local database location.
            string tempDir = Path.Combine(IOSConfig.LocalTempPath, Path.Combine(device.UDID, "Media"));
            dbpath = Path.Combine(tempDir, RecordingDBLoadTask.DB_FILENAME);
            // From major version 12 the cloud database file name replaces the plain one in the
            // same folder.
            if (this.version.Major >= 12)
            {
                dbpath = Path.Combine(tempDir, RecordingDBLoadTask.CLOUDDB_FILENAME);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Holds no open handles: every method opens and disposes its own IOSRecordingDB, so this
        /// has nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Returns false only when the database rows could not be cleared; errors while deleting
        /// device files are logged and still yield true.
        /// </summary>
        public bool ClearAll()
        {
            // Clearing is done only for major version 12 or later with a local database present;
            // every other case falls through to return true.
            if (File.Exists(this.dbpath) && this.version.Major >= 12)
            {
                using (IOSRecordingDB recordDB = new IOSRecordingDB(this.dbpath, this.version))
                {
                    // Device files are touched only after the database rows were cleared.
                    if (recordDB.ClearRecording())
                    {
                        try
                        {
                            var files = this.device.FileService.GetFiles("/Recordings", AFCFileType.File);
                            if (files != null)
                            {
                                foreach (var name in files)
                                {
                                    // Only .m4a files are deleted; other files in /Recordings
                                    // stay.
                                    if (PathUtils.GetExtensionWithoutDot(name).Equals("m4a", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // The sibling composition folder is removed only when the
                                        // audio file was deleted, e.g. /Recordings/memo.m4a leads
                                        // to /Recordings/memo.composition.
                                        if (this.device.FileService.DeleteFile(name))
                                        {
                                            string filename = Path.GetFileNameWithoutExtension(name);
                                            string composition = "/Recordings/" + filename + ".composition";
                                            if (this.device.FileService.DirectoryExists(composition))
                                            {
                                                this.device.FileService.DeleteDirectory(composition);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Loger.WriteLine("ClearAll voice memo :", e);
                        }

                        return true;
                    }
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// #GetItem(long)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PlayableMedia.MediaRecord GetItem(long id)
        {
            PlayableMedia.MediaRecord item;
            // Lazy build on first call: the whole recordings list is read once and indexed by id.
            if (itemsDict == null)
            {
                itemsDict = new Dictionary<long, PlayableMedia.MediaRecord>();
                foreach (PlayableMedia.MediaRecord m in GetAllRecordings())
                {
                    // Rows with id 0 are skipped; for duplicate ids the later row overwrites the
                    // earlier one.
                    if (m.Id != 0)
                    {
                        itemsDict[m.Id] = m;
                    }
                }
            }
            // An unknown id leaves item at its default value, which is returned as is.
            itemsDict.TryGetValue(id, out item);
            return item;
        }

        /// <summary>
        /// #GetAllRecordings()
        /// </summary>
        /// <returns></returns>
        public ICollection<PlayableMedia.MediaRecord> GetAllRecordings()
        {
            List<PlayableMedia.MediaRecord> list = new List<PlayableMedia.MediaRecord>();

            FileInfo file = new FileInfo(this.dbpath);
            // A missing or zero-length local database yields an empty list, not an error.
            if (file.Exists && file.Length > 0)
            {
                using (IOSRecordingDB recordDB = new IOSRecordingDB(this.dbpath, this.version))
                {
                    IEnumerable<BaseIOSRecordingRecord> records = recordDB.GetAllRecordings();
                    AFCFileService service = this.device.FileService;

                    foreach (BaseIOSRecordingRecord r in records)
                    {
                        var item = new PlayableMedia.MediaRecord();
                        item.Id = r.Id;
                        item.SyncId = r.SyncId;
                        item.Title = r.Title;

                        // Only the file name of the database path is kept; an empty title is
                        // replaced by that name without extension, e.g. memo.m4a gives the title
                        // memo.
                        item.FileName = UnixPath.GetFileName(r.Path);
                        if (string.IsNullOrEmpty(r.Title))
                        {
                            item.Title = UnixPath.GetFileNameWithoutExtension(item.FileName);
                        }
                        // The device path is rebuilt from the fixed folder, e.g.
                        // Recordings/memo.m4a, and may be replaced below when that file is absent.
                        item.Path = UnixPath.Combine(DB_DIR, item.FileName);
                        item.Extension = UnixPath.GetExtensionWithoutDot(item.FileName);
                        item.MimeType = ZALRELIN.Common.MimeTypes.MimeTypeByExtension(item.Extension);
                        item.Duration = r.Duration;
                        item.MediaType = ZALRELIN.Device.MediaType.MtRecording;
                        item.Category = ZALRELIN.Device.MediaCategoryType.MctMusic;
                        // Artist is the device name and album and genre are localized fixed
                        // strings, so all recordings group under one album.
                        item.Artist = this.device.Info.DeviceName;
                        item.Album = ML.GetText("INF_VoiceMemoAlbum", "Voice Memos");
                        item.Genre = ML.GetText("INF_VoiceMemoGenre", "Voice Memo");
                        // The year is taken from the added time.
                        item.Year = r.AddedTime.Year;
                        item.ArtworkId = string.Empty;
                        item.ComposerSort = string.Empty;
                        item.TitleSort = item.Title;
                        item.AlbumSort = item.Album;
                        item.ArtistSort = item.Artist;
                        item.AddedTime = r.AddedTime;
                        // IsRecovered is set only from major version 13, where a negative flags
                        // value marks it; on older versions it keeps its default.
                        if (this.device.Info.ProductVersion.Major >= 13)
                        {
                            item.IsRecovered = r.flags < 0;
                        }
                        // Size and modified time come from the device file when it exists at the
                        // rebuilt path.
                        AFCFileInfo fileInfo = service.GetFileInfo(item.Path);
                        if (fileInfo != null && fileInfo.Exists)
                        {
                            item.ModifiedTime = fileInfo.LastWriteTime;
                            item.FileSize = fileInfo.Length;
                        }
                        else
                        {
                            // Fallback when no audio file sits at the rebuilt path: look for a
                            // composition folder with a manifest, or, from major version 15, a
                            // file next to the local database.
                            try
                            {
                                // For Recordings/memo.m4a this checks
                                // Recordings/memo.composition/manifest.plist.
                                string compositionFileName = UnixPath.ChangeExtension(item.Path, ".composition");
                                string manifestPath = UnixPath.Combine(compositionFileName, "manifest.plist");
                                if (service.FileExists(manifestPath))
                                {
                                    NSPropertyList list2 = service.ReadPlistFile(manifestPath);
                                    if (list2 != null)
                                    {
                                        // Only the first decomposed fragment is read, and its
                                        // output URL names the playable file.
                                        NSArray array = list2.ContentDict.TryGetArray("RCDecomposedFragments");
                                        if ((array != null) && (array.Count > 0))
                                        {
                                            NSDictionary dict2 = array[0] as NSDictionary;
                                            if (dict2 != null)
                                            {
                                                Uri uri;
                                                Uri.TryCreate(dict2.TryGetString("RCAVOutputURL"), UriKind.Absolute, out uri);
                                                string prefix = "/var/mobile/Media/";
                                                UnixPath.Combine(prefix, compositionFileName);
                                                if (uri.LocalPath.StartsWith(prefix))
                                                {
                                                    string filePath = uri.LocalPath.Substring(prefix.Length);
                                                    fileInfo = service.GetFileInfo(filePath);
                                                    if (fileInfo != null)
                                                    {
                                                        // Path, extension, time and size switch to the
                                                        // fragment file only if it exists; otherwise the
                                                        // record keeps the rebuilt path and no size.
                                                        if (fileInfo.Exists)
                                                        {
                                                            item.Path = filePath;
                                                            item.Extension = UnixPath.GetExtensionWithoutDot(filePath);
                                                            item.ModifiedTime = fileInfo.LastWriteTime;
                                                            item.FileSize = fileInfo.Length;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (this.device.Info.ProductVersion.Major >= 15)
                                {
                                    // Here Path becomes a local file path beside the database, and
                                    // size and time come from the local file system when it
                                    // exists.
                                    string dbDirPath = Path.GetDirectoryName(this.dbpath);
                                    item.Path = PathUtils.Combine(dbDirPath, item.FileName);
                                    if (File.Exists(item.Path))
                                    {
                                        var localfileInfo = new FileInfo(item.Path);
                                        item.FileSize = localfileInfo.Length;
                                        item.ModifiedTime = localfileInfo.LastWriteTime;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Errors in the fallback are logged and the record is still added
                                // with whatever fields were set.
                                Loger.Error(e);
                            }
                        }
                        list.Add(item);
                    }
                }
            }

            return list;
        }
    }
}

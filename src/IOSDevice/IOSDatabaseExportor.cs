/*
 * Copies photo and media artwork from a device into local file segments, and rebuilds the local
 * photo list from the device's photo database. AFC_SQLiteArtwork reads one artwork as a byte range
 * of a shared artwork data file when that file exists and is non-empty. Otherwise it reads from a
 * per-item file whose path depends on the OS major version. AFC_PhotosSqlite downloads the photo
 * database and any companion files under the device object's monitor and the file-relay lock.
 * AFC_PhotosSqliteScanner then uses a PhotoDatabase to rebuild the photo list, carrying over
 * flagged artwork from before. AFC_PhotosSqliteArtWork opens a segment for its own transfer and
 * has a bitmap crop helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ZALRELIN.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using ZALRELIN.Multimedia;
using ZALRELIN.Multimedia.Database;
using WUL.Zip;

namespace IOSDevice
{
    // ----- Artwork file exporter -----

    internal class AFC_SQLiteArtwork : AFCCommands.TransferTask
    {
        public const string ITUNES_DATABASE_DIR = "/iTunes_Control/iTunes/";
        private const string MS_ITUNES_ARTWORK_FILE = "MediaLibrary-artwork.data";
        private const string ITUNES_ARTWORK_FILE = "/iTunes_Control/iTunes/MediaLibrary-artwork.data";
        private const string MS_ITUNES_ARTWORK_DIR = "/iTunes_Control/iTunes/Artwork";
        private const string MS_ITUNES_ORIGINALS_DIR = "/iTunes_Control/iTunes/Artwork/Originals";

        private ExportInfo info;
        private MediaArtworkInfo mminfo;
        private System.Drawing.Size size;
        /// <summary>
        /// Local file segment, opened anew on each run with a sequential-scan hint and disposed
        /// when ThreadProc returns.
        /// </summary>
        private FileSegment segment;

        /// <summary>
        /// The AFC connection given to the base is taken from the export info's device at
        /// construction.
        /// </summary>
        public AFC_SQLiteArtwork(ExportInfo i, MediaArtworkInfo mi, FileSegment s, System.Drawing.Size size, SyncProgressHandler p, object sender) :
            base(i.Device.ServerServices.Afc, p, sender)
        {
            this.info = i;
            this.mminfo = mi;
            this.size = size;
            this.segment = s;
        }

        /// <summary>
        /// Despite its name, sourceStream receives data: the database route writes the artwork
        /// bytes into it.
        /// </summary>
        protected override bool ThreadProc(object tag)
        {
            using (System.IO.Stream sourceStream = segment.Open(System.IO.FileOptions.SequentialScan))
            {
                return this.TransferArtwork(sourceStream, size);
            }
        }

        /// <summary>
        /// Takes the database route when the shared artwork data file on the device exists with a
        /// non-zero size. A missing or empty file sends the request down the per-item file route.
        /// </summary>
        private bool TransferArtwork(System.IO.Stream sourceStream, System.Drawing.Size size)
        {
            bool result = false;
            AFCCommands afc = this.Adapter;
            if (afc.FileExists(StringTable.Get(16014)) && afc.GetFileInfo(StringTable.Get(16014)).Size > 0L)
            {
                result = DB_TransferArtwork(afc, sourceStream, size);
            }
            else
            {
                result = FS_TransferArtwork(afc, sourceStream, size);
            }
            return result;
        }

        /// <summary>
        /// Builds the remote path of the item's own artwork file. On OS major 8 or later, the
        /// folder id is formatted under one directory, or under a second directory if no file is
        /// there. Below 8, AFCPathUtil derives a directory and file name from SourceIndex. An empty
        /// id or index leaves the path empty. A found file is handed to an image adapter, and its
        /// task result is returned.
        /// </summary>
        private bool FS_TransferArtwork(AFCCommands afc, System.IO.Stream sourceStream, System.Drawing.Size size)
        {
            string remotepath = string.Empty;
            string remotedir, remotefile;
            if (info.Device.ServerServices.Afc.ProductVersion.Major >= 8)
            {
                this.Value = 1;
                string photoid = this.mminfo.FolderId;
                if (!string.IsNullOrEmpty(photoid))
                {
                    remotepath = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
                        StringTable.Get(4939),
                        StringTable.Get(16111), photoid);
                    // The second location is not checked here; the existence test below covers
                    // both cases.
                    if (!info.Device.ServerServices.Afc.FileExists(remotepath))
                    {
                        remotepath = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
                        StringTable.Get(4939),
                        StringTable.Get(16172), photoid);
                    }
                }
            }
            else
            {
                this.Value = 3;
                this.CheckWorkerCancelled();
                if (!string.IsNullOrEmpty(mminfo.SourceIndex))
                {
                    bool successed = AFCPathUtil.GetPhotoInfo(mminfo.SourceIndex, out remotedir, out remotefile);
                    this.CheckWorkerCancelled();
                    // SourceIndex is formatted into the path after the directory and file parts.
                    remotepath = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
                        StringTable.Get(16253),
                        StringTable.Get(16111), remotedir, remotefile, mminfo.SourceIndex);
                }
            }
            // An empty path also reaches this check.
            if (afc.FileExists(remotepath))
            {
                using (System.IO.Stream remoteStream = afc.GetFileStream(remotepath))
                {
                    AFCExporter adapter = ImageAdapter.Create(remoteStream, sourceStream, 524288);
                    return this.WaitTask(adapter);
                }
            }
            return false;
        }

        /// <summary>
        /// Reads DataSizeInBytes bytes, starting at OffsetInArtworkDB in the shared artwork file,
        /// and writes them to sourceStream in one call. Example: offset 4096 with size 1200 reads
        /// bytes 4096 through 5295. A size above int.MaxValue makes the checked cast throw
        /// OverflowException. If the stream ends before the buffer is full, the method returns
        /// false and writes nothing. The remote stream is disposed in finally on every path.
        /// </summary>
        private bool DB_TransferArtwork(AFCCommands afc, System.IO.Stream sourceStream, System.Drawing.Size size)
        {
            this.Value = 1;
            System.IO.Stream mediaDataStream = afc.GetFileStream(StringTable.Get(16014));
            try
            {
                CheckWorkerCancelled(20);
                long offset = mediaDataStream.Seek(this.mminfo.OffsetInArtworkDB, System.IO.SeekOrigin.Begin);
                byte[] buffer = new byte[checked((int)this.mminfo.DataSizeInBytes)];
                CheckWorkerCancelled(50);
                // A single Read call may return fewer bytes than asked, so reading repeats until
                // the whole buffer is filled.
                int count = 0;
                while (count < buffer.Length)
                {
                    int read = mediaDataStream.Read(buffer, count, buffer.Length - count);
                    if (read <= 0)
                    {
                        return false;
                    }
                    count += read;
                }
                sourceStream.Write(buffer, 0, (int)buffer.Length);
                CheckWorkerCancelled(100);
                return true;
            }
            finally
            {
                if (mediaDataStream != null)
                {
                    mediaDataStream.Dispose();
                }
            }
        }
    }

    // ----- Photo database exporter -----

    internal class AFC_PhotosSqlite : AFCExporter
    {
        private const string PHOTO_DATA_DIR = "PhotoData/";
        private const string PHOTOS_DATABASE_FILE = "Photos.sqlite";
        private const string PHOTOS_DATABASE_FILE_WAL = "Photos.sqlite-wal";
        private const string PHOTOS_DATABASE_FILE_SHM = "Photos.sqlite-shm";
        private const string REMOTE_PHOTOS_DATABASE_FILE = "PhotoData/Photos.sqlite";
        private const string REMOTE_PHOTOS_DATABASE_FILE_WAL = "PhotoData/Photos.sqlite-wal";
        private const string REMOTE_PHOTOS_DATABASE_FILE_SHM = "PhotoData/Photos.sqlite-shm";

        /// <summary>
        /// Supplies the device; the device object also serves as the monitor that serializes the
        /// download.
        /// </summary>
        private PhotoDatabaseExportor photoSource;
        /// <summary>
        /// Set by ThreadProc, so DatabaseFile returns null, and Database is built with a null path,
        /// until ThreadProc has run once.
        /// </summary>
        private string databaseFile;
        /// <summary>
        /// When false, an existing local copy is reused without contacting the device.
        /// </summary>
        private bool ignoreBackup;

        public AFC_PhotosSqlite(PhotoDatabaseExportor photoSource, bool ignoreBackup, SyncProgressHandler p, Object sender) :
            base(p, sender)
        {
            this.photoSource = photoSource;
            this.ignoreBackup = ignoreBackup;
        }

        /// <summary>
        /// Unless an existing copy may be reused, downloads the main file and then each companion
        /// that exists remotely, each stage depending on the one before. Success depends only on
        /// whether the main file exists locally afterwards, so a failed companion download still
        /// returns true. If the main file is missing while the device is connected and nothing was
        /// cancelled, ErrorText is set and 4097 is ORed into ErrCode. With no AFC connection the
        /// result is false and no error is set.
        /// </summary>
        protected override bool ThreadProc(object tag)
        {
            DeviceServices services = photoSource.Device.ServerServices;
            string backupDir = PathUtil.Combine(BackupPaths.DataDir, services.UniqueId, StringTable.Get(16416));
            // Assigned before the early return, so DatabaseFile is set even when the old copy is
            // reused.
            databaseFile = PathUtil.Combine(backupDir, StringTable.Get(16427));
            string walFile = Path.Combine(backupDir, StringTable.Get(16454));
            string shmFile = Path.Combine(backupDir, StringTable.Get(16489));
            if (!ignoreBackup)
            {
                if (File.Exists(databaseFile))
                {
                    return true;
                }
            }
            bool result = false;
            object deviceLock = photoSource.Device;
            // The device monitor is taken first and the file-relay lock inside it; they are
            // released in reverse order.
            Monitor.Enter(deviceLock);
            try
            {
                OutputUtil.WriteLine(StringTable.Get(16524), OutputType.Detail);
                this.Value = 3;
                AFCCommands afc = services.Afc;
                if (afc != null)
                {
                    services.LockServerConn(AMDeviceResKey.FileRelay);
                    try
                    {
                        if (this.WaitTask(afc.DownloadFile(StringTable.Get(16569), databaseFile, null, TaskOwner.Default)))
                        {
                            this.CheckWorkerCancelled();
                            if (!this.IsCancelled && (!afc.FileExists(StringTable.Get(16616)) || this.WaitTask(afc.DownloadFile(StringTable.Get(16616), walFile, null, TaskOwner.Default))))
                            {
                                this.CheckWorkerCancelled();
                                if (!this.IsCancelled && (!afc.FileExists(StringTable.Get(16671)) || this.WaitTask(afc.DownloadFile(StringTable.Get(16671), shmFile, null, TaskOwner.Default))))
                                {
                                    this.CheckWorkerCancelled();
                                    OutputUtil.WriteLine(StringTable.Get(16726), OutputType.Detail);
                                }
                            }
                        }
                        result = File.Exists(databaseFile);
                        if (!result)
                        {
                            if (!this.IsCancelled)
                            {
                                if (afc.IsConnected)
                                {
                                    this.ErrorText = StringTable.Get(16767);
                                    int code = 4097;
                                    // Bits already in ErrCode are kept; for example, an ErrCode of
                                    // 2 becomes 4099.
                                    this.ErrCode = this.ErrCode | code;
                                }
                            }
                        }
                    }
                    finally
                    {
                        services.UnlockServerConn(AMDeviceResKey.FileRelay);
                    }
                }
            }
            finally
            {
                Monitor.Exit(deviceLock);
            }
            return result;
        }

        public string DatabaseFile
        {
            get
            {
                return databaseFile;
            }
        }

        /// <summary>
        /// Builds a new wrapper over the local file on each get. Below OS major 5 it throws
        /// NotSupportedException, with the major version in the message, instead of returning null.
        /// </summary>
        public PhotoDatabase Database
        {
            get
            {
                DeviceServices services = photoSource.Device.ServerServices;
                int major = services.Afc.ProductVersion.Major;
                if (major >= 5)
                {
                    return new PhotosSqliteDatabase(services, databaseFile);
                }
                throw new NotSupportedException(string.Format(StringTable.Get(16810), major));
            }
        }
    }

    internal class AFC_PhotosSqliteScanner : AFCExporter
    {
        private PhotoDatabaseExportor photoSource;
        private PhotoDatabase database;

        /// <summary>
        /// Uses the base's parameterless constructor, so no progress handler or sender is attached.
        /// </summary>
        public AFC_PhotosSqliteScanner(PhotoDatabaseExportor photoSource, PhotoDatabase database)
        {
            this.photoSource = photoSource;
            this.database = database;
        }

        /// <summary>
        /// Snapshots each photo's artworks that have the 8 or 0x20 flag bit set, keyed by
        /// SourceIndex. It then clears the photo list and rebuilds it from the database between
        /// BeginUpdate and EndUpdate. The rebuild and a media update run while holding both the
        /// file-relay lock and the monitor of the object that LockServerConn returns. On success
        /// the source is marked Prepared and listeners are notified. The closing log lines run even
        /// on failure.
        /// </summary>
        protected override bool ThreadProc(object tag)
        {
            this.Value = 3;
            SyncDevice device = photoSource.Device;
            PhotoCollection photoList = photoSource.PhotoList;
            OutputUtil.WriteLine(string.Concat(device.Info.DisplayName, StringTable.Get(16869)), OutputType.Info);
            Dictionary<string, Dictionary<string, MediaMixtureInfo>> dictionary = new Dictionary<string, Dictionary<string, MediaMixtureInfo>>();

            foreach (PhotoMixtureInfo item in photoList)
            {
                Dictionary<string, MediaMixtureInfo> dictionary2 = new Dictionary<string, MediaMixtureInfo>();
                // Add throws if two kept artworks of one photo share a SourceIndex, and
                // dictionary.Add below throws on a repeated PhotoKey.
                for (int i = item.Artworks.Count - 1; i >= 0; i--)
                {
                    MediaMixtureInfo mediaMixtureInfo = (MediaMixtureInfo)item.Artworks[i];
                    // Either bit keeps the artwork: for example, Flag 0x08 or 0x28 is kept, while
                    // 0x10 is skipped.
                    if (((int)mediaMixtureInfo.Flag & 8) != 8)
                    {
                        if (((int)mediaMixtureInfo.Flag & 0x20) != 0x20)
                        {
                            continue;
                        }
                    }
                    dictionary2.Add(mediaMixtureInfo.SourceIndex, mediaMixtureInfo);
                }
                // Photos with no kept artwork are left out, so the map holds only photos that have
                // something to carry over.
                if (dictionary2.Count > 0)
                {
                    dictionary.Add(item.PhotoKey, dictionary2);
                }
            }

            // The list is cleared only after the snapshot, so the kept artworks survive in the map
            // for ProcessParsedElements.
            photoList.ListClear();
            this.CheckWorkerCancelled();
            photoSource.BeginUpdate();
            try
            {
                // The object returned by LockServerConn is also used as a monitor; finally
                // releases both in reverse order.
                object obj2 = device.ServerServices.LockServerConn(AMDeviceResKey.FileRelay);
                Monitor.Enter(obj2);
                try
                {
                    ProcessParsedElements(photoList, database, dictionary);
                    base.CheckWorkerCancelled();
                    this.WaitTask(photoSource.Device.UpdateMedia(false));
                    base.CheckWorkerCancelled();
                }
                finally
                {
                    Monitor.Exit(obj2);
                    device.ServerServices.UnlockServerConn(AMDeviceResKey.FileRelay);
                }
                photoSource.SyncState = SyncState.Prepared;
                photoList.NotifyChanged();
                return true;
            }
            finally
            {
                photoSource.EndUpdate();
                if (OutputUtil.IsEnabled(OutputType.Detail))
                {
                    OutputUtil.WriteLine(string.Format(StringTable.Get(16916), device.Info.DisplayName, photoSource.FileCount), OutputType.Detail);
                }
                OutputUtil.WriteLine(string.Concat(device.Info.DisplayName, StringTable.Get(16979)), OutputType.Info);
            }
        }

        /// <summary>
        /// Does nothing unless the database uses parsed elements. For each pair with Status 0, it
        /// marks the file, creates a photo and adds it to the list, then adds the database's
        /// artwork elements to that photo. Old artworks still left in the map are appended to the
        /// new photo whose Id equals the old PhotoKey.
        /// </summary>
        private void ProcessParsedElements(PhotoCollection photoList, PhotoDatabase database, Dictionary<string, Dictionary<string, MediaMixtureInfo>> albumDic)
        {
            if (database.UseParsedElements)
            {
                IList<PhotoMixtureInfo.AlbumElementPair> photoAlbumInfos = database.GetParsedElements();
                Dictionary<string, PhotoMixtureInfo> changedPhotos = new Dictionary<string, PhotoMixtureInfo>();

                foreach (PhotoMixtureInfo.AlbumElementPair pair in photoAlbumInfos)
                {
                    if (pair.Status == 0)
                    {
                        photoSource.MarkFile(pair.Path);
                        Dictionary<string, MediaMixtureInfo> oldArtworks;
                        // oldArtworks stays null when the photo had no kept artwork.
                        albumDic.TryGetValue(pair.PhotoKey, out oldArtworks);
                        PhotoMixtureInfo newPhoto = new PhotoMixtureInfo(photoSource, pair);
                        photoList.ListAdd(newPhoto);
                        // Add throws ArgumentException if two pairs produce the same photo Id.
                        changedPhotos.Add(newPhoto.Id, newPhoto);
                        foreach (MediaMixtureInfo.ArtworkElement element in database.GetArtworkElements(newPhoto))
                        {
                            MediaMixtureInfo artwork = null;
                            // Builds a new artwork when no old one has this id, or when the old
                            // one lacks the 0x20 bit. An old one without 0x20 is removed so that
                            // it is not appended again later. An old one with 0x20 is kept instead
                            // of a rebuilt copy. Example: old Flag 0x08 is replaced, while 0x20 is
                            // kept.
                            if (oldArtworks == null || !oldArtworks.TryGetValue(element.Id, out artwork) || ((int)artwork.Flag & 0x20) != 0x20)
                            {
                                if (artwork != null)
                                {
                                    oldArtworks.Remove(element.Id);
                                }
                                photoSource.MarkArtwork(element.Path);
                                MediaMixtureInfo newArtwork;
                                // SingleData elements become plain artwork and SingleRef elements
                                // become album artwork. Other types are ignored, although their
                                // path was already marked.
                                if (element.Type == MediaType.SingleData)
                                {
                                    newArtwork = new MediaMixtureInfo(newPhoto, element);
                                }
                                else if (element.Type == MediaType.SingleRef)
                                {
                                    newArtwork = new PhotoAlbumMixtureInfo(newPhoto, element);
                                }
                                else
                                {
                                    newArtwork = null;
                                }
                                if (newArtwork != null)
                                {
                                    newPhoto.Artworks.ListAdd(newArtwork);
                                    newArtwork.MoveToFinal();
                                }
                            }
                        }
                        newPhoto.Artworks.AcceptChanges();
                        newPhoto.MoveToFinal();
                    }
                }

                // Old photos whose key matches no new photo Id are dropped, together with their
                // kept artworks.
                foreach (KeyValuePair<string, Dictionary<string, MediaMixtureInfo>> oldPhoto in albumDic)
                {
                    PhotoMixtureInfo photoInfo;
                    if (changedPhotos.TryGetValue(oldPhoto.Key, out photoInfo))
                    {
                        foreach (KeyValuePair<string, MediaMixtureInfo> artwork in oldPhoto.Value)
                        {
                            photoInfo.Artworks.ListAdd(artwork.Value);
                        }
                    }
                }
            }
        }
    }

    internal partial class AFC_PhotosSqliteArtWork : AFCCommands.TransferTask
    {
        private PhotoDatabaseExportor photoSource;
        private MediaMixtureInfo mminfo;
        private System.Drawing.Size size;
        private FileSegment segment;

        public AFC_PhotosSqliteArtWork(PhotoDatabaseExportor photoSource, MediaMixtureInfo mi, FileSegment s, System.Drawing.Size size, SyncProgressHandler p, object sender) :
            base(photoSource.Device.ServerServices.Afc, p, sender)
        {
            this.photoSource = photoSource;
            this.mminfo = mi;
            this.size = size;
            this.segment = s;
        }

        /// <summary>
        /// The segment is disposed when TransferArtwork returns or throws.
        /// </summary>
        protected override bool ThreadProc(object tag)
        {
            using (System.IO.Stream sourceStream = segment.Open(System.IO.FileOptions.SequentialScan))
            {
                return this.TransferArtwork(mminfo, size, sourceStream);
            }
        }

        /// <summary>
        /// area must lie within the source bounds, or LockBits throws. The result uses the source's
        /// pixel format.
        /// </summary>
        private static System.Drawing.Bitmap CropBitmap(System.Drawing.Bitmap source, System.Drawing.Rectangle area)
        {
            BitmapData data = source.LockBits(area, ImageLockMode.ReadOnly, source.PixelFormat);
            System.Drawing.Bitmap result;
            // The view wraps the locked pixel memory without copying it. Clone makes an
            // independent bitmap before that memory is released, and disposing the view leaves the
            // source untouched.
            using (System.Drawing.Bitmap view = new System.Drawing.Bitmap(area.Width, area.Height, data.Stride, data.PixelFormat, data.Scan0))
            {
                result = view.Clone(new System.Drawing.Rectangle(0, 0, area.Width, area.Height), data.PixelFormat);
            }
            // Unlocked only after the clone, because the view reads directly from the locked
            // buffer.
            source.UnlockBits(data);
            return result;
        }
    }
}

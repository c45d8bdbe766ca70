/*
 * Represents one photo or video on an iOS device by wrapping an IOSPhotoRecord, whose fields back
 * many of the properties and whose attrs flags track pending work. Changes go out as asynchronous
 * tasks: Save picks an add, delete or modify task from ItemState and commits it through the
 * folder's owner, and Put uploads content. Completion handlers then clear the IsNew, IsUploading
 * or IsDeleted flags. Reads pick a source in order: a local LibraryPhotos copy, then a backup file
 * when the owner's loadWay includes Backup, then the device itself. HEIC content can be converted
 * to JPEG on export or open, and edited images are looked up under PhotoData/Mutations or
 * PhotoData/Metadata.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using ZALRELIN.Conversion;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base.Photos;

namespace ZALRELIN.Device.IOS
{
    internal class Photo : DataItem<IOSPhotoRecord>, IPhoto, IIOSPhoto, ISimilarPhoto
    {
        /// <summary>
        /// Owning folder. Its Owner supplies ids, the device, the task queue and the favorites, so
        /// it must be set before any of those are used.
        /// </summary>
        PhotoFolder folder;


        /// <summary>
        /// Set by the AddedTime and ModifiedTime setters (hasModifiedTime below as well); writing
        /// DateCreated or DateModified directly leaves both flags unchanged.
        /// </summary>
        internal bool hasAddedTime;
        internal bool hasModifiedTime;
        /// <summary>
        /// 发起同步的Backup的UID，供批量删除图片时查询时使用，其它情况下可忽略
        /// </summary>
        internal string backupuid;
        /// <summary>
        /// Backup file that OpenFile prefers over the device when the path is non-empty and exists;
        /// Assign(IOSPhotoRecord) clears it together with backupuid.
        /// </summary>
        internal string backupPath;
        /// <summary>
        /// Kept only in memory, not in the record, and starts as true.
        /// </summary>
        private bool isCloudExist = true;
        /// <summary>
        /// Set to true only by Assign(object), after metadata has been copied from another IPhoto.
        /// </summary>
        internal bool infoAssigned;

        /// <summary>
        /// Creates a photo that is not yet on the device. The record is flagged IsNew and filled by
        /// Record.Create; the flag stays until ResetNewAdded clears it, which OnAdded does after an
        /// add task.
        /// </summary>
        public Photo(PhotoFolder folder, string path, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
        {
            this.folder = folder;
            this.Record.attrs = MediaAttributes.IsNew;

            // Both the id and the UID come from the owning PhotoManager, so folder must already
            // belong to one.
            int photoId = folder.Owner.CreateNewPhotoId();
            string photoUID = folder.Owner.CreateNewPhotoUID();

            this.Record.Create(photoId, photoUID, path, mediaType, createTime, modifiedTime);
        }

        /// <summary>
        /// Wraps an existing record. folder is stored before FixVeryLargeFileSize because that
        /// method reaches the device through folder.Owner.
        /// </summary>
        public Photo(PhotoFolder folder, IOSPhotoRecord photoInfo)
            : base(photoInfo)
        {
            this.folder = folder;

            FixVeryLargeFileSize();
        }

        /// <summary>
        /// Replaces the wrapped record. backupuid and backupPath belong to the previous record, so
        /// clearing them makes AutoUID fall back to the new uid and stops OpenFile from reading the
        /// old backup file.
        /// </summary>
        internal void Assign(IOSPhotoRecord record)
        {
            this.backupuid = null;
            this.backupPath = null;
            this.Record = record;
            FixVeryLargeFileSize();
        }

        /// <summary>
        /// Copies descriptive metadata from any IPhoto. Other sources are ignored, and infoAssigned
        /// stays unchanged for them.
        /// </summary>
        public void Assign(object source)
        {
            if (source is IPhoto)
            {
                IPhoto p = (IPhoto)source;
                this.Title = p.Title;
                // The file name keeps this photo's own extension: a source IMG_0001.HEIC with
                // Extension JPG becomes IMG_0001.JPG.
                this.FileName = UnixPath.ChangeExtension(p.FileName, Extension);
                this.Size = p.Size;
                this.MediaType = p.MediaType;

                // Going through the property setters converts the times to the record's double
                // form and raises hasAddedTime and hasModifiedTime.
                this.AddedTime = p.AddedTime;
                this.ModifiedTime = p.ModifiedTime;
                this.Resolution = p.Resolution;
                this.Latitude = p.Latitude;
                this.Longitude = p.Longitude;

                this.infoAssigned = true;
            }
        }

        /// <summary>
        /// A negative stored size is treated as unusable and replaced by the length the device file
        /// service reports for Record.path. If the lookup returns null or the file is missing, the
        /// negative value is kept. Non-negative sizes are never rechecked.
        /// </summary>
        private void FixVeryLargeFileSize()
        {
            if (this.Record.filesize < 0)
            {
                AFCFileInfo info = folder.Owner.Device.BaseDevice.FileService.GetFileInfo(this.Record.path);
                if (info != null && info.Exists)
                {
                    this.Record.filesize = info.Length;
                }
            }
        }

        /// <summary>
        /// GetSaveTask can return null, for example for an unchanged item; that null is passed to
        /// AddTaskAndCommit and returned as is.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            AsyncTask task = this.GetSaveTask(callback, userState);
            folder.Owner.AddTaskAndCommit(task);
            return task;
        }

        /// <summary>
        /// Chooses the device operation from ItemState. Null is returned for states not listed, for
        /// deletions already flagged IsDeleted, for edits to photos still flagged IsNew, and for
        /// deletions of photos never written.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            SyncItemAsyncTask task = null;
            switch (this.ItemState)
            {
                case DataItemState.Added:
                    task = GetSaveTask(completed, userState, SyncItemAction.Add, OnAdded);
                    break;
                case DataItemState.Deleted:
                    // A photo still flagged IsNew was never written to the device. Deleting it
                    // only accepts the change locally and reports success to the callback at once,
                    // with no task.
                    if ((this.Record.attrs & MediaAttributes.IsNew) == MediaAttributes.IsNew)
                    {
                        // AcceptChanges runs before the callback, so the handler already sees the
                        // item settled.
                        AcceptChanges();
                        if (completed != null)
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Succeeded, 0, string.Empty, SyncItemAction.Delete));
                    }
                    else
                    {
                        // Camera roll deletions use a dedicated delete task instead of a
                        // transaction, and favorites are not touched on this path.
                        if (folder.Category == MediaFolderCategory.CameraRoll)
                        {
                            task = GetDeleteCameraPhotoTask(completed, userState);
                        }
                        else if ((this.Record.attrs & MediaAttributes.IsDeleted) != MediaAttributes.IsDeleted)
                        {
                            //此时需要添加了一个临时的mask标识，供在批量删除插入删除记录时判定
                            this.folder.Owner.Favorites.DelPhotoFromAllFavorites(this, folder);
                            // OnDeleted clears this mask once the transaction finishes. A second
                            // Save while it is still set creates no new task.
                            this.Record.attrs |= MediaAttributes.IsDeleted;
                            task = GetSaveTask(completed, userState, SyncItemAction.Delete, OnDeleted);
                        }
                    }
                    break;
                case DataItemState.Modified:
                    // Edits to a photo still flagged IsNew are not sent on their own and yield
                    // null.
                    if ((this.Record.attrs & MediaAttributes.IsNew) != MediaAttributes.IsNew)
                    {
                        task = GetSaveTask(completed, userState, SyncItemAction.Modify, null);
                    }
                    break;
            }
            return task;
        }

        /// <summary>
        /// Wraps the change in a TransactionTask keyed by UID. onSave runs when it finishes:
        /// OnAdded for an add, OnDeleted for a delete, nothing for a modify.
        /// </summary>
        private SyncItemAsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState, SyncItemAction action, SyncCompletedHandler onSave)
        {
            return new TransactionTask(UID, this, OnSaveWorker, onSave, userState, completed, action);
        }

        private SyncItemAsyncTask GetDeleteCameraPhotoTask(SyncItemCompletedHandler completed, object userState)
        {
            return new Photos.DeleteCameraPhotoTask(this, completed, userState);
        }

        /// <summary>
        /// Worker step of the transaction. It returns true without touching the record or the
        /// device.
        /// </summary>
        private bool OnSaveWorker(AsyncTask sender, object userState)
        {
            return true;
        }

        /// <summary>
        /// Clears IsNew and IsUploading after an add task. The result in e is not inspected, so
        /// this happens on failure too.
        /// </summary>
        private void OnAdded(object sender, SyncCompletedEventArgs e)
        {
            ResetNewAdded();
        }

        /// <summary>
        /// Removes the temporary IsDeleted mask set in GetSaveTask, whatever the result in e.
        /// </summary>
        private void OnDeleted(object sender, SyncCompletedEventArgs e)
        {
            this.Record.attrs &= ~MediaAttributes.IsDeleted;
        }

        /// <summary>
        /// Uploads new content for this photo. IsUploading is raised first; within this class only
        /// ResetNewAdded clears it.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            //首先添加IsUploading
            Record.attrs |= MediaAttributes.IsUploading;
            // Size is taken from the source length before the upload task is built.
            Size = source.Length;
            //必须设定为此函数中指定的extension，因为PhotoUploadTask使用的是UploadFileName 使用 dst[0].Extension
            Extension = IFileProviderHelper.GetFileExtension(source);

            // OnUploadCompleted is first in the delegate chain, so the photo accepts its changes
            // before the caller's handler runs. A null completed leaves OnUploadCompleted as the
            // only handler.
            SyncCompletedHandler addCompleted = new SyncCompletedHandler(OnUploadCompleted);
            addCompleted += completed;
            Photos.PhotoUploadTask task = new ZALRELIN.Device.IOS.Photos.PhotoUploadTask(UID, this, source, addCompleted, userState);
            
            folder.Owner.AddTaskAndCommit(task);
            return task;
        }

        /// <summary>
        /// Accepts changes only when the upload succeeded and the item has not been detached in the
        /// meantime.
        /// </summary>
        private void OnUploadCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded && this.ItemState != ZALRELIN.Device.DataItemState.Detached)
            {
                this.AcceptChanges();
            }
        }

        /// <summary>
        /// Thumbnail fetches go straight to the device file service's receive queue, not through
        /// the owner's commit.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            Photos.PhotoThumbnailTask task = new ZALRELIN.Device.IOS.Photos.PhotoThumbnailTask(folder.Owner, this, storage, resolution, completed, userState);
            
            folder.Owner.Device.BaseDevice.FileService.AddReceiveTask(task);
            return task;
        }

        /// <summary>
        /// Setting a thumbnail is not supported and always throws.
        /// </summary>
        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #region GetFile & OpenFile
        /// <summary>
        /// Copies a device path into storage, taking the source in this order: the local
        /// LibraryPhotos copy if it exists, the backup file when loadWay includes Backup, and
        /// otherwise the device through FileManager.GetFile. The local copy is read through
        /// GetBackupFile, with path as the device-side name.
        /// </summary>
        IAsyncTask GetFile(string path, IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            string localPath = GetLibraryPhotosPath(path);
            if (!string.IsNullOrEmpty(localPath) && File.Exists(localPath))
            {
                return PhotoManager.Device.FileManager.GetBackupFile(localPath, path, storage, completed, userState);
            }
            else if ((this.PhotoManager.loadWay & PhotoLoadWay.Backup) == PhotoLoadWay.Backup)
                return PhotoManager.Device.FileManager.GetBackupFile(GetBackupPath(path), path, storage, completed, userState);
            else
                return PhotoManager.Device.FileManager.GetFile(path, storage, completed, userState);
        }
        
        /// <summary>
        /// Opens a stream, choosing the source in the same order as GetFile. One extra step comes
        /// before the device: the backupPath field, used when it is non-empty and FileManager
        /// reports it exists. The negated condition reduces to exactly that.
        /// </summary>
        Stream OpenFile(string path, FileStreamAccess access, FileOptions options)
        {
            string localPath = GetLibraryPhotosPath(path);
            if (!string.IsNullOrEmpty(localPath) && File.Exists(localPath))
            {
                return PhotoManager.Device.FileManager.Open(localPath, path, access, options);
            }
            else if ((this.PhotoManager.loadWay & PhotoLoadWay.Backup) == PhotoLoadWay.Backup)
                return PhotoManager.Device.FileManager.Open(GetBackupPath(path), path, access, options);
            else if (!(string.IsNullOrEmpty(backupPath) || !PhotoManager.Device.FileManager.Exists(backupPath)))
                return PhotoManager.Device.FileManager.Open(backupPath, path, access, options);
            else
                return PhotoManager.Device.FileManager.Open(path, access, options);
        }
        #endregion

        /// <summary>
        /// Copies the original file at Path.
        /// </summary>
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return GetFile(Path, storage, completed, userState);
        }

        /// <summary>
        /// Exports into a directory as one MultiAsyncTask: the original under FileName, the live
        /// photo movie under LivePhotoName, and a JPEG copy for HEIF photos. Sub-tasks get null
        /// callbacks, so only the combined task reports to completed.
        /// </summary>
        public IAsyncTask Get(IMutableDirectoryInfo storage, SyncCompletedHandler completed, object userState)
        {
            MultiAsyncTask t = new MultiAsyncTask(completed, userState);

            //真实图片
            t.Add(GetFile(Path, storage.GetFile(FileName), null, null));

            //如果是livePhoto，获取预览动图
            if (this.IsLivePhoto)
            {
                t.Add(GetFile(LivePhotoPath, storage.GetFile(LivePhotoName), null, null));
            }

            //如果是HEIF图片
            if (this.IsHeifPhoto)
            {
                // The conversion reads the HEIF file directly from the device file service, so the
                // local and backup sources that GetFile tries are not used here.
                AFCFileService fs = this.PhotoManager.Device.BaseDevice.FileService;
                if (fs.FileExists(Path))
                {
                    //将HEIF图片转化为JPG后导出
                    string out_filename = UnixPath.ChangeExtension(FileName, "JPG");
                    // The output keeps the base name with a JPG extension, so IMG_0001.HEIC is
                    // written as IMG_0001.JPG beside the original in the same directory.
                    Photos.GetHeifConvertTask conv = new ZALRELIN.Device.IOS.Photos.GetHeifConvertTask(fs, this.Path, storage.GetFile(out_filename), ImageFormat.Jpeg, null, null);
                    fs.AddReceiveTask(conv);
                    t.Add(conv);
                }
                else
                {
                    // A missing HEIF file is only logged; the original and any live photo movie
                    // are still exported.
                    ZALRELIN.Common.Loger.WriteLine("Heic get file is not exist: " + Path, ZALRELIN.Common.LogLevel.Error);
                }
            }
            // The combined task is started before it is returned.
            t.Start(false);
            return t;
        }

        /// <summary>
        /// Returns a provider for one file of the photo without starting a transfer. Both adjusted
        /// types map to AdjustOrOriginalPath, which falls back to Path when no edited file is
        /// found; unknown types throw ArgumentException.
        /// </summary>
        public IFileProvider GetFile(IOSPhotoFileType photoType)
        {
            string path;
            switch (photoType)
            {
                case IOSPhotoFileType.PhotoOrigin:
                    path = this.Path;
                    break;
                case IOSPhotoFileType.PhotoMovie:
                    path = this.LivePhotoPath;
                    break;
                case IOSPhotoFileType.PhotoAdjOrigin:
                case IOSPhotoFileType.PhotoAdjJpg:
                    path = this.AdjustOrOriginalPath;
                    break;
                default:
                    throw new ArgumentException("photoType");
            }
            
            IFileProvider provider;
            // A local LibraryPhotos copy is used first.
            string localPath = GetLibraryPhotosPath(path);
            if (!string.IsNullOrEmpty(localPath) && File.Exists(localPath))
            {
                provider = new FileProvider(localPath);
            }
            else
            {
                if ((this.PhotoManager.loadWay & PhotoLoadWay.Backup) == PhotoLoadWay.Backup)
                {
                    // The backup file is used only if it exists; otherwise the code falls through
                    // to the device's file info.
                    provider = new FileProvider(GetBackupPath(path));
                    if (provider.Exists)
                        return new PhotoFileProvider(this, provider, false);
                }
                provider = this.PhotoManager.Device.BaseDevice.FileService.GetFileInfo(path);
            }

            // Every result, the backup case included, is wrapped in a PhotoFileProvider tied to
            // this photo.
            return new PhotoFileProvider(this, provider, false);
        }

        /// <summary>
        /// Copies one file of the photo into storage. PhotoAdjOrigin converts an HEIC edited or
        /// original file to JPEG, and returns null without calling completed when that file is
        /// missing on the device. PhotoAdjJpg copies the same path with no conversion.
        /// </summary>
        public IAsyncTask Get(IFileConsumer storage, IOSPhotoFileType photoType, SyncCompletedHandler completed, object userState)
        {
            string path;
            switch (photoType)
            {
                //get the origin picture
                case IOSPhotoFileType.PhotoOrigin:
                {
                    path = this.Path;
                    return GetFile(path, storage, completed, userState);
                }
                //get livepicture
                case IOSPhotoFileType.PhotoMovie:
                {                
                    return GetFile(this.LivePhotoPath, storage, completed, userState);
                }
                //get adjusted
                case IOSPhotoFileType.PhotoAdjOrigin:
                {
                    path = this.AdjustOrOriginalPath;
                    // HEIC is checked on the chosen path with HEIF.IsHEICFile, not through the
                    // record's IsHeifPhoto state flag.
                    if (HEIF.IsHEICFile(path))
                    {
                        AFCFileService fs = this.PhotoManager.Device.BaseDevice.FileService;
                        if (fs.FileExists(path))
                        {
                            // The conversion task reports to completed itself and is queued on the
                            // device file service, bypassing GetFile's local and backup sources.
                            Photos.GetHeifConvertTask conv = new ZALRELIN.Device.IOS.Photos.GetHeifConvertTask(fs, path, storage, ImageFormat.Jpeg, completed, userState);
                            fs.AddReceiveTask(conv);
                            return conv;
                        }
                        else
                        {
                            ZALRELIN.Common.Loger.WriteLine("Get Heic2 file is not exist: " + path, ZALRELIN.Common.LogLevel.Error);
                            return null;
                        }
                    }
                    else
                    {
                        return GetFile(path, storage, completed, userState);
                    }
                }
                case IOSPhotoFileType.PhotoAdjJpg:
                {
                    path = this.AdjustOrOriginalPath;
                    return GetFile(path, storage, completed, userState);
                }
                default:
                    throw new ArgumentException("photoType");
            }
        }

        /// <summary>
        /// Opens one file of the photo as a stream, mapping types to paths the same way Get does.
        /// </summary>
        public Stream Open(IOSPhotoFileType photoType, FileStreamAccess mode, FileOptions options)
        {
            string path;
            switch (photoType)
            {
                //get the origin picture
                case IOSPhotoFileType.PhotoOrigin:
                {
                    path = Path;
                    return OpenFile(path, mode, options);
                }
                //get livepicture
                case IOSPhotoFileType.PhotoMovie:
                {                
                    return OpenFile(this.LivePhotoPath, mode, options);
                }
                //get adjusted
                case IOSPhotoFileType.PhotoAdjOrigin:
                {
                    path = this.AdjustOrOriginalPath;
                    Stream stream = OpenFile(path, mode, options);
                    // HEIC content is converted fully into memory. On success the memory stream is
                    // rewound and returned, and the source stream is closed. On failure the memory
                    // stream is closed and the original HEIC stream is returned still open.
                    if (HEIF.IsHEICFile(path))
                    {
                        //将HEIF图片转换为JPG
                        MemoryStream newMs = new MemoryStream();
                        if(HEIF.ConvertTo(stream, newMs, ImageFormat.Jpeg))
                        {
                            newMs.Position = 0;
                            stream.Close();
                            stream = newMs;
                        }
                        else
                        {
                            newMs.Close();
                        }
                    }
                    return stream;
                }
                //get adjusted jpg
                case IOSPhotoFileType.PhotoAdjJpg:
                {
                    path = this.AdjustOrOriginalPath;
                    return OpenFile(path, mode, options);
                }
                default:
                    throw new ArgumentException("photoType");
            }
        }

        /// <summary>
        /// Opens the original file at Path.
        /// </summary>
        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            return OpenFile(Path, access, options);
        }

        /// <summary>
        /// Clears IsNew and IsUploading together and leaves all other attribute flags intact.
        /// </summary>
        internal void ResetNewAdded()
        {
            this.Record.attrs &= ~(MediaAttributes.IsNew | MediaAttributes.IsUploading);
        }

        /// <summary>
        /// Builds the backup file id from CameraRollDomain and the device path prefixed with Media,
        /// so DCIM/100APPLE/IMG_0001.JPG becomes Media/DCIM/100APPLE/IMG_0001.JPG. The device's
        /// BackupInfo then maps that id to a local file path.
        /// </summary>
        private string GetBackupPath(string path)
        {
            string uid = BackupService.GetBackupFileId("CameraRollDomain", UnixPath.Combine("Media", path));
            return folder.Owner.Device.BackupInfo.GetBackupFilePath(uid);
        }

        private string GetLibraryPhotosPath(string path)
        {
            string tempPath = string.Empty;
            if (path.StartsWith("PhotoData/Sync/100SYNCD"))
            {
                tempPath = PathUtils.Combine(PathUtils.Combine(IOSConfig.LocalTempPath, this.PhotoManager.Device.BaseDevice.UDID, "LibraryPhotos"), System.IO.Path.GetFileName(path));
            }
            return tempPath;
        }

        public PhotoFolder Folder
        {
            get { return folder; }
        }

        public PhotoManager PhotoManager
        {
            // Null when folder is null.
            get 
            { 
                if(folder != null)
                    return folder.Owner;
                return null;
            }
        }

        #region IPhoto 成员
        /// <summary>
        /// The interface key is Record.uid, the same value as Id and UID.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get { return UID; }
        }
        /// <summary>
        /// id
        /// </summary>
        public int IntId
        {
            get { return Record.id; }
            internal set { Record.id = value; }
        }

        /// <summary>
        /// 本地数据库的ID 
        /// </summary>
        public string Id
        {
            // Returns Record.uid, exactly as UID does.
            get { return Record.uid; }
        }

        /// <summary>
        /// 同步源端创建图片时产生的UID
        /// </summary>
        public string UID
        {
            get { return Record.uid; }
            set { Record.uid = value; }
        }

        /// <summary>
        /// 由autoUid接口返回的UID
        /// </summary>
        public string AutoUID
        {
            // Falls back to Record.uid when backupuid is null or empty, which is always the case
            // right after Assign(IOSPhotoRecord).
            get
            {
                if (string.IsNullOrEmpty(this.backupuid))
                    return Record.uid;
                else
                    return backupuid;
            }
        }


        /// <summary>
        /// 云端的唯一ID
        /// </summary>
        public string CloudGuid
        {
            get { return Record.cloudGuid; }
        }

        public string Title
        {

            get
            {

                return Record.title;
            }
            set
            {
                Record.title = value;
            }
        }

        public string SynTitle
        {
            get { return Record.syntitle; }
        }
        
        public string FileName
        {
            get { return Record.filename; }
            set { Record.filename = value; }
        }

        /// <summary>
        /// 获取原始的文件名
        /// </summary>
        public string OriginalFileName
        {
            get { return Record.originalfilename; }
            set { Record.originalfilename = value; }
        }

        public string Extension
        {
            get
            {
                return Record.extension;
            }
            // Null, empty or unchanged values are ignored. A new extension also renames filename
            // and originalfilename and resets the mime type; for example, JPG turns IMG_0001.HEIC
            // into IMG_0001.JPG.
            set
            {
                if (!string.IsNullOrEmpty(value) && value != this.Record.extension)
                {
                    Record.extension = value;
                    Record.originalfilename = UnixPath.ChangeExtension(Record.originalfilename, value);
                    Record.filename = UnixPath.ChangeExtension(Record.filename, value);
                    Record.mimetype = ZALRELIN.Common.MimeTypes.MimeTypeByExtension(value);
                }
            }
        }

        /// <summary>
        /// 获取文件路径
        /// </summary>
        public string Path
        {
            get 
            { 
                return Record.path; 
            }
        }

        public string BackupPath
        {
            get
            {
                // Recomputed from Path through GetBackupPath on every read.
                return GetBackupPath(Path);
            }
        }

        /// <summary>
        /// 获取修改后图片的文件名
        /// </summary>
        public string AdjustmentPath
        {
            // Looks for an edited version only when the record is flagged as mutated and is not a
            // video. Device candidates are checked in order: FullSizeRender.jpg and then
            // FullSizeRender.heic under /PhotoData/Mutations/<dir>/<title>/Adjustments, then the
            // file name with a JPG extension in that folder without the leading slash, then
            // PhotoData/Metadata/<dir>/<title>.medium.JPG. The first one found wins, and none
            // gives an empty string. A single read can make up to four device lookups.
            get
            {
                string adjustFullPath = string.Empty;

                IOSPhotoRecord r = Record;
                if (IsAdjustment && r.mediaType != MediaType.VIDEO)
                {
                    FileManager2 fileManager = this.PhotoManager.Device.FileManager;

                    // For path DCIM/100APPLE/IMG_0001.HEIC and title IMG_0001, this is
                    // /PhotoData/Mutations/DCIM/100APPLE/IMG_0001/Adjustments/FullSizeRender.jpg.
                    string jpgPath = UnixPath.Combine(
                        "/PhotoData/Mutations",
                        UnixPath.GetDirectoryName(r.path),
                        r.title,
                        "Adjustments",
                        "FullSizeRender.jpg"
                        );

                    string heicPath = UnixPath.Combine(
                        "/PhotoData/Mutations",
                        UnixPath.GetDirectoryName(r.path),
                        r.title,
                        "Adjustments",
                        "FullSizeRender.heic"
                        );
                    //有调整，调整路径最优先
                    if (fileManager.Exists(jpgPath))
                    {
                        adjustFullPath = jpgPath;
                        return adjustFullPath;
                    }
                    else if (fileManager.Exists(heicPath))
                    {
                        adjustFullPath = heicPath;
                        return adjustFullPath;
                    }

                    string adjustImgPath = UnixPath.Combine(
                        "PhotoData/Mutations",
                        UnixPath.GetDirectoryName(r.path),
                        r.title,
                        "Adjustments",
                        UnixPath.ChangeExtension(r.filename, "JPG")
                        );

                    // This candidate is relative, unlike the two above, which start with a slash.
                    if (fileManager.Exists(adjustImgPath))
                    {
                        adjustFullPath = adjustImgPath;
                        return adjustFullPath;
                    }
                    else
                    {
                        string medLoc = UnixPath.Combine("PhotoData/Metadata",
                            UnixPath.GetDirectoryName(r.path),
                            r.title+".medium.JPG"
                        );
                        // The medium render under Metadata is the last fallback.
                        if (fileManager.Exists(medLoc))
                        {
                            adjustFullPath = medLoc;
                        }
                    }                   
                }
                return adjustFullPath;
            }
        }

        public string AdjustOrOriginalPath
        {
            // An empty AdjustmentPath means no edit was found, so Record.path is used. Each read
            // repeats AdjustmentPath's device lookups.
            get
            {
                //如果图片被修改过，则返回修改过的图片
                string adjustFullPath;
                IOSPhotoRecord r = Record;
                string adjustmentPath = AdjustmentPath;
                if (!string.IsNullOrEmpty(adjustmentPath))
                {
                    adjustFullPath = adjustmentPath;
                }
                //否则，返回原始图片
                else
                {
                    adjustFullPath = r.path;
                }
                return adjustFullPath;
            }
        }

        /// <summary>
        /// 返回文件的大小
        /// </summary>
        public long Size
        {
            get { return this.Record.filesize; }
            // The setter writes the record directly; Put fills it from the source length.
            set { this.Record.filesize = value; }
        }

        /// <summary>
        /// 针对win2k提供的添加时间
        /// </summary>
        public double AddeddbTime
        {
            get { return this.Record.addeddbTime; }
            set { this.Record.addeddbTime = value; }
        }

        /// <summary>
        /// 获取或设置创建时间
        /// </summary>
        public DateTime AddedTime
        {
            // The record keeps a double. Reads convert it with DateTimeFrom2001 as UTC, and the
            // setter converts back with ToEpoch2001.
            get { return DateTimeUtils.DateTimeFrom2001(this.Record.datecreated, DateTimeKind.Utc); }
            set 
            {
                this.Record.datecreated = DateTimeUtils.ToEpoch2001(value);
                hasAddedTime = true;
            }
        }

        public DateTime ModifiedTime
        {
            get { return DateTimeUtils.DateTimeFrom2001(this.Record.datemodified, DateTimeKind.Utc); }
            set 
            {
                this.Record.datemodified = DateTimeUtils.ToEpoch2001(value);
                hasModifiedTime = true;
            }
        }

        internal double DateCreated
        {
            // Raw record value: no conversion, and no update to hasAddedTime.
            get { return this.Record.datecreated; }
            set { this.Record.datecreated = value; }
        }

        internal double DateModified
        {
            get { return this.Record.datemodified; }
            set { this.Record.datemodified = value; }
        }

        public double Latitude
        {
            get { return Record.latitude; }
            set { Record.latitude = value; }
        }

        public double Longitude
        {
            get { return Record.longitude; }
            set { Record.longitude = value; }
        }

        public int ThumbnailIndex
        {
            get { return this.Record.thumbnailindex; }
        }

        /// <summary>
        /// 设定图片的旋转方向
        /// </summary>
        public PhotoOrientation Orientation
        {
            get { return Record.orientation; }
            set { Record.orientation = value; }
        }

        /// <summary>
        /// 获取设备folder的ID
        /// </summary>
        public string FolderId
        {
            // Throws NullReferenceException when folder is null.
            get { return Folder.Id; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.storeMedium; }
        }

        /// <summary>
        /// 获取或设定媒体类型
        /// </summary>
        public MediaType MediaType
        {
            get { return this.Record.mediaType; }
            set { this.Record.mediaType = value; }
        }

        /// <summary>
        /// 文件的mime类型, eg: image/jpeg
        /// </summary>
        public string MimeType
        {
            get { return this.Record.mimetype; }
            set { this.Record.mimetype = value; }
        }

        /// <summary>
        /// 记录在媒体数据库设置的属性
        /// </summary>
        public MediaAttributes Attributes
        {
            get { return this.Record.attrs; }
            set { this.Record.attrs = value; }
        }

        public MediaCategoryType Category
        {
            get 
            {
                // Videos in the camera roll count as HomeVideo and other videos as Movie; every
                // non-video is Photo.
                if (this.MediaType == MediaType.VIDEO)
                {
                    if (folder.Category == MediaFolderCategory.CameraRoll)
                        return MediaCategoryType.HomeVideo;
                    return MediaCategoryType.Movie;
                }

                return MediaCategoryType.Photo;
            }
        }

        /// <summary>
        /// 图片大小
        /// </summary>
        public Size Resolution
        {
            get { return this.Record.resolution; }
            set { this.Record.resolution = value; }
        }

        /// <summary>
        /// 以毫秒为单位的视频长度
        /// </summary>
        public double Duration
        {
            get { return Record.duration; }
            set
            {
                Record.duration = value;
            }
        }

        public string Artist
        {
            // Artist, Album, Genre and Year have no backing store here: reads return empty or
            // zero, and writes are dropped.
            get { return String.Empty; }
            set { }
        }

        public string Album
        {
            get { return string.Empty; }
            set { }
        }

        public string Genre
        {
            get { return String.Empty; }
            set { }
        }

        public int Year
        {
            get { return 0; }
            set { }
        }

        #region IIOSPhoto成员

        public bool IsHeifPhoto
        {
            get
            {
                // This and the flags below each test one bit of Record.state.
                return ((Record.state & IOSPhotoStates.PS_HEIFPhoto) == IOSPhotoStates.PS_HEIFPhoto);
            }
        }

        public bool IsRawPhoto
        {
            get
            {
                return ((Record.state & IOSPhotoStates.PS_RawPhoto) == IOSPhotoStates.PS_RawPhoto);
            }

        }

        public bool IsLivePhoto
        {
            get { return ((Record.state & IOSPhotoStates.PS_LivePhoto) == IOSPhotoStates.PS_LivePhoto); }
        }

        public bool Favorited
        {
            get { return ((Record.state & IOSPhotoStates.PS_Favorites) == IOSPhotoStates.PS_Favorites); }
        }

        public bool IsAdjustment
        {
            // AdjustmentPath looks for an edited file only when this flag is set.
            get { return ((Record.state & IOSPhotoStates.PS_Mutated) == IOSPhotoStates.PS_Mutated); }
        }

        /// <summary>
        /// 返回livephotoname如：IMG_0094.MOV
        /// </summary>
        public string LivePhotoName
        {
            get
            {
                return Record.LivePhotoName;
            }
        }

        /// <summary>
        /// 返回livephoto路径如：PhotoData/Sync/100SYNCD/IMG_0094.MOV
        /// </summary>
        public string LivePhotoPath
        {
            get 
            {
                return Record.LivePhotoPath;
            }
        }

        public bool CanDelete
        {
            // Tests attrs rather than state, unlike the neighbouring flags.
            get { return ((this.Record.attrs & MediaAttributes.CanDelete) == MediaAttributes.CanDelete); }
        }

        public IOSPhotoStates PhotoState
        {
            get { return this.Record.state; }
        }

        public bool BurstCover
        {
            get { return (Record.state & IOSPhotoStates.BurstCover) == IOSPhotoStates.BurstCover; }
        }

        public string BurstId
        {
            get { return Record.burstuid; }
        }

        public bool IsCloudExist
        {
            get { return isCloudExist; }

            set
            {
                isCloudExist = value;
            }
        }

        #endregion

        #region ISimilarPhoto 成员
        /// <summary>
        /// 如果等于 > 0 同组图片之间标识一样，如果图片是相似图片中含有数字1 低于0的证明此图不是相似图
        /// </summary>
        public int SimilarID { get; set; }
        #endregion
        #endregion
    }
}

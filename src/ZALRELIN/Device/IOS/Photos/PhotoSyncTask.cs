/*
 * Runs one photo sync session with the device. It turns the local photo library into a metadata
 * plist and writes that plist to the device. It then uploads whichever assets the device asks for
 * in each asset manifest, and reloads the device photo database so each uploaded photo can be
 * matched to its new record. OnWork drives the whole sequence, and Init must run inside it first:
 * GetPhotoList fills oldPhotoDict and adds the re-upload tasks that GetAlbumList and SendAssets
 * read later. On OS 8.3 or later, photos whose device file time has drifted are re-uploaded, and
 * their old files are parked as .bak copies until the upload ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;

using ZALRELIN.Common;
using ZALRELIN.Device.Base.Photos;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Photos
{
    /// <summary>
    /// Sync task for the photo data class. Its state is built in Init, used by the metadata, upload
    /// and refresh steps, and torn down in OnWork's finally block.
    /// </summary>
    class PhotoSyncTask : AirTraffSyncTask
    {
        /// <summary>
        /// Device directory for the sync plists; OnWork creates it before writing the library
        /// plist.
        /// </summary>
        private const string UPLOAD_PHOTOLIB_PLIST_DIR = "Photos/Sync/";
        /// <summary>
        /// Target of the metadata plist. QueryDevicePhotoLibUUID also reads it, as the second
        /// choice, to reuse a previous library UUID.
        /// </summary>
        private const string UPLOAD_PHOTOLIB_PLIST_PATH = "Photos/Sync/PhotoLibrary.plist";
        /// <summary>
        /// Third-choice source of the library UUID in QueryDevicePhotoLibUUID.
        /// </summary>
        private const string LIBRARY_UUID_PLIST_PATH = "Photos/Sync/CurrentLibraryUUID.plist";
        /// <summary>
        /// First-choice source of the library UUID and stored user agent in
        /// QueryDevicePhotoLibUUID.
        /// </summary>
        private const string LASTSYNCED_PLIST_PATH = "Photos/Sync/PhotoLibrary.plist.lastsynced";

        /// <summary>
        /// Device directory for uploaded photo files. SendAssets creates it, if missing, before
        /// each upload.
        /// </summary>
        private const string UPLOAD_PHOTO_DIR = "Airlock/Photo/";
        /// <summary>
        /// Device directory for thumbnails. SendAssets creates it, if missing, before each upload.
        /// </summary>
        private const string UPLOAD_THUMB_DIR = "Photos/Thumbs/";

        private PhotoManager photoManager;
        /// <summary>
        /// Photos queued for re-upload because their device file changed, keyed by their previous
        /// UID. Built by GetPhotoList and read by the backup, restore and album ordering code.
        /// </summary>
        private Dictionary<string, Photo> oldPhotoDict;
        /// <summary>
        /// Asset entries of the metadata plist, one per photo in photoList and in the same order.
        /// </summary>
        private List<NSDictionary> assetList;
        /// <summary>
        /// Existing photos from user folders, sorted by CompareByAddedTime. The iOS 8.3 path of
        /// RefreshNewPhotos walks this list again.
        /// </summary>
        private List<Photo> photoList;
        /// <summary>
        /// Album entries of the metadata plist, appended after the asset entries in ToPlist.
        /// </summary>
        private List<NSDictionary> albumList;
        /// <summary>
        /// Default user agent value written into the metadata plist. QueryDevicePhotoLibUUID
        /// replaces it with the value stored in a previous sync plist when one is found.
        /// </summary>
        private string iTunesUserAgent = "iTunes/12.7 (Windows; Microsoft Windows 7 x64 Ultimate Edition Service Pack 1 (Build 7601); x64) AppleWebKit/7600.5017.0.22";

        /// <summary>
        /// Upload tasks taken from the caller's task list, followed by the re-upload tasks added by
        /// GetPhotoList.
        /// </summary>
        private System.Collections.Generic.List<PhotoUploadTask> uploadTasks;
        private int firstUploadTaskCount;
        /// <summary>
        /// Number of successful uploads across all manifests. OnWork refreshes the photo database
        /// only when this is above zero.
        /// </summary>
        private int allSentedCount;

        /// <summary>
        /// Cached library UUID. Once set, QueryDevicePhotoLibUUID returns it without reading any
        /// plist again.
        /// </summary>
        private string libraryUUID;

        /// <summary>
        /// True when the device OS version is 8.3 or later. It switches on the re-upload and .bak
        /// backup handling for changed photos.
        /// </summary>
        private bool needFixIOS83;

        /// <summary>
        /// Per-album asset order read from the device by GetAssetsAlbumOrder; null when the file is
        /// missing or unreadable.
        /// </summary>
        NSDictionary assetsAlbumOrderDict;
        /// <summary>
        /// Device path of the album order plist read by GetAssetsAlbumOrder.
        /// </summary>
        const string assetsAlbumOrder = "PhotoData/Sync/assetsAlbumOrder";

        public PhotoSyncTask(AMDevice device, ICollection<TransactionTask> tasks, PhotoManager photoManager, SyncCompletedHandler completed, object userState)
            : base(device, tasks, AirSyncDataClass.Photo, completed, userState)
        {
            this.photoManager = photoManager;
            // Any version from 8.3 up, such as 9.0, sets the flag; 8.2 leaves it false.
            this.needFixIOS83 = this.photoManager.Device.DeviceInfo.OSVersionCode >= new Version(8, 3);
        }

        /// <summary>
        /// Builds the sync state in a fixed order. oldPhotoDict must exist before GetPhotoList
        /// clears and fills it. The album order must be loaded before GetAlbumList reads it.
        /// GetAlbumList must run after GetPhotoList, because it maps changed photos through
        /// oldPhotoDict.
        /// </summary>
        private void Init()
        {
            uploadTasks = new List<PhotoUploadTask>();
            foreach (TransactionTask task in tasks)
            {
                PhotoUploadTask uploadTask = task as PhotoUploadTask;
                // Cancelled tasks and tasks of other types are left out of the upload list
                // entirely.
                if (uploadTask != null && !uploadTask.IsCancelled)
                {
                    // LoadInfo step events wrap the EXIF fix and the time backfill for each task.
                    uploadTask.OnStepChanging(PhotoUploadTask.Steps.LoadInfo, null);
                    uploadTasks.Add(uploadTask);

                    uploadTask.FixImageExif();

                    // When the source is a file, its creation and last-write times fill in the
                    // photo's added and modified times, but only for values the photo does not
                    // already carry.
                    IFileSystemInfo osi = uploadTask.Source as IFileSystemInfo;
                    if (osi != null)
                    {
                        if (!uploadTask.Photo.hasAddedTime)
                        {
                            uploadTask.Photo.AddedTime = osi.CreationTime;
                        }
                        if (!uploadTask.Photo.hasModifiedTime)
                        {
                            uploadTask.Photo.ModifiedTime = osi.LastWriteTime;
                        }
                    }
                    uploadTask.OnStepChanged(PhotoUploadTask.Steps.LoadInfo, null);
                }
            }
            // Counted before GetPhotoList appends re-upload tasks, so only the caller's tasks are
            // included.
            firstUploadTaskCount = uploadTasks.Count;
            this.oldPhotoDict = new Dictionary<string, Photo>();
            assetsAlbumOrderDict = GetAssetsAlbumOrder();
            assetList = GetPhotoList();
            albumList = GetAlbumList();
        }

        /// <summary>
        /// Runs the whole sync and returns true only when the device reports the sync finished. If
        /// the database repair or the sync request fails, nothing else runs and the result is
        /// false.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            bool result = false;
            if (AutoRepairDB())
            {
                this.StepCount = 6;

                allSentedCount = 0;
                bool needEndRead = false;

                // Power assertions are sent here and again before each manifest, so the device
                // keeps working during the session.
                SendPowerAssertion();
                this.OnProgress(10);

                if (SendSyncRequest())
                {
                    this.OnProgress(20);
                    IncStep();

                    // Both response listeners are started before Init and the plist upload, so
                    // replies that arrive during those steps are not missed.
                    IAsyncTask syncAllowedTask = SyncAllowedResponse();
                    IAsyncTask syncFinishedTask = SyncFinishedResponse(new SyncCompletedHandler(OnSyncFinished));

                    try
                    {
                        Init();
                        this.SendStatusMessage("Syncing Photo(Step 1/4)");
                        this.OnProgress(30);
                        IncStep();
                        // ToPlist must run after Init, since it reads assetList, albumList and the
                        // library folder that Init prepared.
                        NSDictionary plist = ToPlist();
                        if (Loger.Contain(LogLevel.Debug))
                        {
                            Loger.WriteLine("SendMetadataSync = " + plist.ToString(), LogLevel.Debug);
                        }

                        this.SendStatusMessage("Syncing Photo(Step 2/4)");
                        this.OnProgress(40);
                        IncStep();
                        if (!fileSystem.DirectoryExists(UPLOAD_PHOTOLIB_PLIST_DIR))
                        {
                            fileSystem.CreateDirectory(UPLOAD_PHOTOLIB_PLIST_DIR);
                        }
                        if (!this.IsCancelled)
                        {
                            this.SendStatusMessage("Syncing Photo(Step 3/4)");
                            SendPlist(fileSystem, UPLOAD_PHOTOLIB_PLIST_PATH, plist);
                            this.OnProgress(50);
                            IncStep();

                            if (SendMetadataSyncFinishedAndBackupPhotos())
                            {
                                // Each pass takes one asset manifest from the device and uploads
                                // the assets it asks for. The loop ends on cancellation, when the
                                // connection stops, or when the waiter reports the sync completed.
                                while (this.CanContinue && airTraff.Started && !assetWaiter.SyncCompleted)
                                {
                                    NSDictionary assetManifest = assetWaiter.WaitOneAssetManifest();
                                    if (assetManifest != null)
                                    {
                                        SendPowerAssertion();
                                        this.SendStatusMessage("Syncing Photo(Step 4/4)");
                                        SendPing();
                                        this.OnProgress(60);
                                        IncStep();
                                        // Read access is opened only once, on the first manifest;
                                        // needEndRead makes the finally block close it exactly
                                        // once.
                                        if (!needEndRead)
                                        {
                                            photoManager.BeginRead();
                                            needEndRead = true;
                                        }
                                        SendAssets(assetManifest);
                                    }
                                }
                                result = assetWaiter.SyncFinished;
                            }
                            else
                            {
                                this.OnProgress(70);
                                IncStep();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.Write("SendMetadata Error", ex);
                        this.Error = ex;
                        ErrorText = ex.Message;

                        // Any exception in the steps above is recorded on the task and reported to
                        // the device as a failed sync.
                        SendSyncFailed((int)SyncResult.Failed);
                    }
                    finally
                    {
                        // Runs first in cleanup, so .bak files left by failed or skipped
                        // re-uploads are renamed back before anything else.
                        CleanPhotoBackup();
                        this.OnProgress(80);

                        if (this.IsCancelled)
                        {
                            SendSyncFailed((int)SyncResult.Failed);
                        }
                        this.OnProgress(90);
                        IncStep();

                        // The code waits for the sync-allowed listener to finish, then cancels
                        // both listeners so neither stays pending after the task ends.
                        WaitTaskDone(syncAllowedTask);
                        syncAllowedTask.Cancel();
                        syncFinishedTask.Cancel();

                        // With no successful upload there are no new device records to match, so
                        // the database reload is skipped.
                        if (allSentedCount > 0)
                        {
                            RefreshNewPhotos(result);
                        }

                        if (needEndRead)
                        {
                            photoManager.EndRead();
                        }
                        this.OnProgress(100);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// On OS 8.3 or later, each changed photo's device file is renamed to its path plus .bak
        /// before metadata completion is reported, and the backup path is stored on the photo for
        /// later restore or delete. For example, a photo file named a.JPG becomes a.JPG.bak. A
        /// failed rename leaves backupPath unset, so that photo is neither restored nor deleted
        /// later.
        /// </summary>
        private bool SendMetadataSyncFinishedAndBackupPhotos()
        {
            if (this.needFixIOS83 && oldPhotoDict.Count > 0)
            {
                foreach(var oldPhoto in oldPhotoDict.Values)
                {
                    string oldPath = oldPhoto.Path;
                    string bakPath = oldPath + ".bak";
                    if (fileSystem.Rename(oldPath, bakPath))
                    {
                        oldPhoto.backupPath = bakPath;
                    }
                }
            }
            SendPowerAssertion();
            return SendMetadataSyncFinished();
        }

        /// <summary>
        /// Renames every .bak file that still exists back to the photo's path, then clears
        /// backupPath. It stops at once if the device file system is no longer started, and it
        /// skips photos whose backup was already removed after a successful upload.
        /// </summary>
        private void CleanPhotoBackup()
        {
            if (this.needFixIOS83 && oldPhotoDict != null)
            {
                foreach (var oldPhoto in oldPhotoDict.Values)
                {
                    if (!fileSystem.Started) return;

                    string bakPath = oldPhoto.backupPath;
                    if (!string.IsNullOrEmpty(bakPath) && fileSystem.FileExists(bakPath))
                    {
                        string oldPath = oldPhoto.Path;
                        fileSystem.Rename(bakPath, oldPath);
                        oldPhoto.backupPath = null;
                    }
                }
            }
        }
        
        /// <summary>
        /// Called when the sync-finished response arrives. A failed result marks this task
        /// unsuccessful and cancels only the transaction tasks that have not completed.
        /// </summary>
        private void OnSyncFinished(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Failed)
            {
                IsSuccess = false;
                //执行失败的任务对象取消操作
                foreach (TransactionTask obj in tasks)
                {
                    if (!obj.IsCompleted)
                    {
                        obj.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike OnSyncFinished, this cancels every task, completed or not.
        /// </summary>
        protected override void OnCanceling(EventArgs e)
        {
            //执行取消任务操作
            foreach (TransactionTask obj in tasks)
            {
                obj.Cancel();
            }
        }

        /// <summary>
        /// Reloads the device photo database and matches photos to their new records. It then fires
        /// completion on every upload task, passing isSuccess only when the task itself succeeded
        /// and its record was found.
        /// </summary>
        private void RefreshNewPhotos(bool isSuccess)
        {
            bool shouldLoadData = false;
            int loadPhotoDBCount = 0;
            // Runs one database load and matching pass. It updates the captured counter and the
            // retry flag that the do-while loop below reads.
            void Refreshing()
            {
                shouldLoadData = false;
                ++loadPhotoDBCount;
                PhotoDBLoadTask task = new PhotoDBLoadTask(photoManager, SyncLoadKind.BackupPhotos, MobileResLoadWay.Nothing, DateTime.Now, null, null);

                // If the load fails, shouldLoadData stays false, so the loop below ends and no
                // task is fired in this pass.
                if (ExecuteTask(task))
                {
                    photoManager.BeginRead();
                    try
                    {
                        using (IPhotoDB db = task.PhotoDB)
                        {
                            // Records are keyed by uid. Entries with an empty uid are skipped, and
                            // a later record with the same uid replaces an earlier one.
                            Dictionary<string, IOSPhotoRecord> records2 = new Dictionary<string, IOSPhotoRecord>();
                            foreach (IOSPhotoRecord photofile in db.GetPhotos(photoManager.Folders.LibraryFolder))
                            {
                                if (!string.IsNullOrEmpty(photofile.uid))
                                {
                                    records2[photofile.uid] = photofile;
                                }
                            }

                            // Library photos that are added or modified but were not re-uploaded
                            // (backupuid is null) take their fields from the device record
                            // matching their AutoUID, and are then marked unchanged.
                            if (this.needFixIOS83)
                            {
                                foreach (var photo in this.photoList)
                                {
                                    var state = photo.ItemState;
                                    if (photo.backupuid == null)
                                    {
                                        if (state == DataItemState.Modified || state == DataItemState.Added)
                                        {
                                            IOSPhotoRecord record2;
                                            if (records2.TryGetValue(photo.AutoUID, out record2))
                                            {
                                                photo.BeginEdit();
                                                photo.Assign(record2);
                                                photo.EndEdit();
                                                photo.AcceptChanges();
                                            }
                                        }
                                    }
                                }
                            }

                            foreach (PhotoUploadTask uploadTask in uploadTasks)
                            {
                                // A task whose upload failed skips matching and is fired with
                                // false.
                                bool success = uploadTask.IsSuccess;
                                if (success)
                                {
                                    success = false;
                                    Photo photo = uploadTask.Photo;
                                    if (photo != null)
                                    {
                                        IOSPhotoRecord record2;
                                        // Matched by UID. For re-uploaded photos, SendAssets has
                                        // already set UID back to the previous one.
                                        if (records2.TryGetValue(photo.UID, out record2))
                                        {
                                            photo.BeginEdit();
                                            photo.Assign(record2);
                                            photo.EndEdit();
                                            photo.AcceptChanges();
                                            success = true;
                                        }
                                        else if (loadPhotoDBCount <= 3)
                                        {
                                            // The device has not indexed this upload yet. Except
                                            // on the last load, the loop stops here, so this task
                                            // and the ones after it are not fired in this pass.
                                            // Sleep gives the database time before the next load.
                                            shouldLoadData = true;
                                            Sleep(3000);
                                            break;
                                        }
                                        // Before the last load this runs only after a matching
                                        // record was found, because the else branch leaves the
                                        // loop.
                                        photo.ResetNewAdded();
                                    }
                                }

                                // On the last load, a successful upload with no matching record
                                // reaches this line with success false, so it is fired as failed.
                                uploadTask.FireCompleted(isSuccess && success);
                            }
                        }
                    }
                    finally
                    {
                        this.photoManager.EndRead();
                    }
                }
            }
            // Runs at most four loads. The counter reaches 1, 2 and 3 with a retry allowed each
            // time; after the fourth load it is 4, so the loop stops even if a record is still
            // missing.
            do
            {
                Refreshing();
            }
            while (shouldLoadData && loadPhotoDBCount <= 3);
        }

        /// <summary>
        /// 发送上传文件
        /// </summary>
        private int SendAssets(NSDictionary assetManifest)
        {
            // result counts assets uploaded from this manifest; lostReport counts requested assets
            // that no task sent.
            int result = 0;
            int lostReport = 0;

            // Maps each requested asset ID to its part entry. UploadAsset marks an entry as sent,
            // and unmarked entries are reported below.
            Dictionary<string, PhotoAssetPart> map = ParsePhotoAssetManifest(assetManifest);

            if (uploadTasks.Count > 0)
            {
                foreach (var uploadTask in uploadTasks)
                {
                    if (IsCancelled)
                        break;
                    if (!airTraff.Started)
                        break;

                    PhotoAssetPart item;
                    // Only tasks that are not cancelled, not completed yet (a failed or finished
                    // upload is not sent again) and requested in this manifest are uploaded. The
                    // device chooses which assets it wants.
                    if (!uploadTask.IsCancelled && !uploadTask.IsCompleted && map.TryGetValue(uploadTask.UID, out item))
                    {
                        // Both target directories are checked before each upload, so they exist
                        // even if something removed them between manifests.
                        if (!fileSystem.DirectoryExists(UPLOAD_THUMB_DIR))
                        {
                            fileSystem.CreateDirectory(UPLOAD_THUMB_DIR);
                        }

                        if (!fileSystem.DirectoryExists(UPLOAD_PHOTO_DIR))
                        {
                            fileSystem.CreateDirectory(UPLOAD_PHOTO_DIR);
                        }

                        if (UploadAsset(uploadTask, item))
                        {
                            var photo = uploadTask.Photo;
                            var bakPath = photo.backupPath;
                            // A backup path means this was a re-upload of a changed photo. The
                            // photo takes back its previous UID, and the .bak file is deleted so
                            // CleanPhotoBackup will not restore it. An empty backup path restores
                            // the UID but deletes nothing.
                            if (bakPath != null)
                            {
                                photo.UID = photo.backupuid;
                                if (!string.IsNullOrEmpty(bakPath))
                                {
                                    device.FileService.DeleteFile(bakPath);
                                    photo.backupPath = null;
                                }
                            }

                            ++result;
                            ++allSentedCount;
                        }
                    }
                }
            }
            // Lost assets are reported only while the connection is still started; after a cancel
            // break, the remaining ones are left unreported.
            if (airTraff.Started)
            {
                if (map.Count > 0)
                {
                    foreach (var pair in map)
                    {
                        if (IsCancelled)
                            break;
                        
                        // An unsent entry here is an asset the device requested without a matching
                        // pending task. Each is sent a file error with code -1. Failed uploads
                        // were already reported by UploadAsset and marked as sent.
                        if (!pair.Value.sended)
                        {
                            lostReport++;
                            this.SendFileError(pair.Key, pair.Value.dataClass, -1);
                            Loger.WriteFormat(LogLevel.Error, "The photo assetID={0} was losted!", pair.Key);
                        }
                    }
                }

                if (lostReport > 0)
                {
                    Loger.WriteFormat(LogLevel.Error, "Total {0} photo losted!", lostReport);
                }
            }
            return result;
        }

        /// <summary>
        /// Uploads the file, and on success tells the device the asset is complete at the task's
        /// destination path; on failure it sends a file error instead. The task is fired with the
        /// final result either way, and the part is marked sent so SendAssets does not report it as
        /// lost.
        /// </summary>
        private bool UploadAsset(PhotoUploadTask uploadTask, PhotoAssetPart item)
        {
            bool result = false;
            result = uploadTask.Upload(device, OnUploadProgressChanged);
            if (result)
            {
                result = SendAssetCompleted(item.assetID, item.dataClass, uploadTask.DestPath);
            }
            else
            {
                SendFileError(item.assetID, item.dataClass, -1);
            }
            uploadTask.FireCompleted(result);
            item.sended = true;
            return result;
        }

        /// <summary>
        /// Reads the photo list of an asset manifest into a dictionary keyed by asset ID. A missing
        /// list gives an empty map. Missing fields fall back to an empty ID, false, or a data class
        /// of -1. Dictionary.Add throws if the same asset ID appears twice.
        /// </summary>
        private Dictionary<string, PhotoAssetPart> ParsePhotoAssetManifest(NSDictionary assetManifest)
        {
            Dictionary<string, PhotoAssetPart> result = new Dictionary<string, PhotoAssetPart>();
            object value;
            if (assetManifest.TryFindValue("Params/AssetManifest/Photo", out value))
            {
                foreach (NSDictionary obj in ((NSArray)value))
                {
                    string assetID = obj.TryGetValue("AssetID", string.Empty);
                    string assetType = obj.TryGetValue("AssetType", string.Empty);
                    bool isDownloadable = obj.TryGetValue("IsDownload", false);
                    int dataClass = obj.TryGetValue("Variant/AssetParts", -1);

                    PhotoAssetPart item = new PhotoAssetPart(assetID, assetType, isDownloadable, dataClass);
                    result.Add(assetID, item);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the metadata plist: library kind, user agent and library UUID, plus an updates
        /// array holding every asset entry followed by every album entry.
        /// </summary>
        private NSDictionary ToPlist()
        {
            // The UUID lookup can replace iTunesUserAgent, so it runs before the agent is read.
            string uuid = QueryDevicePhotoLibUUID();
            NSDictionary plist = new NSDictionary
            {
                { "iTunesUserAgent", this.iTunesUserAgent},
                { "libraryKind", "Folder" },
                { "libraryUUID", uuid }
            };

            NSArray updates = new NSArray();
            plist.Add("updates", updates);
            updates.AddRange(this.assetList);
            updates.AddRange(this.albumList);

            //兼容IOS7系统需要有相册列表数据
            if (updates.Count == 0)//没有相片
            {
                PhotoFolder camraRoll = this.photoManager.Folders.LibraryFolder;

                updates.Add(GetAlbumSyncItem(camraRoll.UID, camraRoll.Title, null, AlbumSubClass.Camera, string.Empty));
            }

            return plist;
        }

        /// <summary>
        /// Collects existing photos from user-category folders, sorts them with CompareByAddedTime
        /// and turns each one into an asset entry. On OS 8.3 or later, photos whose device file
        /// changed are also queued for re-upload.
        /// </summary>
        private List<NSDictionary> GetPhotoList()
        {
            oldPhotoDict.Clear();
            photoList = new List<Photo>();
            foreach (PhotoFolder folder in this.photoManager.Folders)
            {
                if (folder.Category == MediaFolderCategory.User)
                {
                    foreach (Photo photo in folder.Items)
                    {
                        if (photo.ItemExists)
                        {
                            // Removed photos are never checked for change. A modify time equal to
                            // default(DateTime) counts as unreadable and is treated as unchanged.
                            if (this.needFixIOS83 && photo.ItemState != DataItemState.Removed)
                            {
                                bool modify = false;
                                if (!string.IsNullOrEmpty(photo.Path))
                                {
                                    DateTime time = fileSystem.GetFileModifyTime(photo.Path);
                                    if (time != default(DateTime))
                                    {
                                        // The difference must be at least one second either way.
                                        // For example, a 0.6 second gap is ignored, while a 1.0
                                        // second gap queues a re-upload.
                                        if (Math.Abs((time - photo.ModifiedTime).TotalSeconds) >= 1)
                                        {
                                            modify = true;
                                        }
                                    }
                                }
                                if (modify)
                                {
                                    // The current UID is kept as backupuid and used as the
                                    // dictionary key. A second photo with the same UID would make
                                    // Add throw.
                                    string oldUID = photo.backupuid = photo.UID;
                                    oldPhotoDict.Add(oldUID, photo);

                                    // The re-upload task reads the photo back from the device file
                                    // and is appended to uploadTasks, so SendAssets can serve it
                                    // when the device requests that UID.
                                    PhotoUploadTask uploadTask = new PhotoUploadTask(oldUID, photo, new DeviceFileProvider(photo, false), null, null);
                                    uploadTasks.Add(uploadTask);
                                }
                            }
                            photoList.Add(photo);
                        }
                    }
                }
            }

            photoList.Sort(CompareByAddedTime);

            List<NSDictionary> result = new List<NSDictionary>();
            foreach (Photo photo in photoList)
            {
                result.Add(GetPhotoSyncItem(photo));
            }
            return result;
        }

        /// <summary>
        /// Sort key for album asset lists: an asset ID with its item state, an explicit order and
        /// an insertion index.
        /// </summary>
        class OrderItem
        {
            public int Order;
            public object Item;

            public DataItemState state;
            public int index;

            public OrderItem(object item, DataItemState state, int order, int index)
            {
                this.Item = item;
                this.state = state;
                this.Order = order;
                this.index = index;
            }

            /// <summary>
            /// Removed items sort after all others. Otherwise Order decides, and index breaks ties.
            /// For example, (Added, order 5, index 1) comes before (Removed, order 0, index 2). Two
            /// non-removed items with order 3 at indexes 4 and 2 sort index 2 first. States that
            /// differ but are both non-removed fall through to Order.
            /// </summary>
            public static int Comparer(OrderItem a, OrderItem b)
            {
                if (a.state != b.state)
                {
                    if (a.state == DataItemState.Removed)
                    {
                        return 1;
                    }
                    if (b.state == DataItemState.Removed)
                    {
                        return -1;
                    }
                }

                int result = a.Order.CompareTo(b.Order);
                if (result == 0)
                {
                    result = a.index.CompareTo(b.index);
                }
                return result;
            }

            /// <summary>
            /// Returns the stored item, which callers set to an asset ID string.
            /// </summary>
            public object UID
            {
                get { return this.Item; }
            }
        }

        /// <summary>
        /// Same removed-last rule as OrderItem.Comparer. Ties on AddeddbTime are broken by IntId,
        /// so photos added at the same time keep a stable order.
        /// </summary>
        private static int CompareByAddedTime(Photo a, Photo b)
        {
            var aState = a.ItemState;
            var bState = b.ItemState;
            if (aState != bState)
            {
                if (aState == DataItemState.Removed)
                {
                    return 1;
                }
                if (bState == DataItemState.Removed)
                {
                    return -1;
                }
            }

            int result = a.AddeddbTime.CompareTo(b.AddeddbTime);
            if (result == 0)
            {
                result = a.IntId.CompareTo(b.IntId);
            }
            return result;
        }

        /// <summary>
        /// Builds the album entry for a library folder, or returns null when it has no existing
        /// items or its type is neither Visible nor Smart.
        /// </summary>
        private NSDictionary GetAlbumSyncInfo(PhotoFolder folder)
        {
            List<OrderItem> objectList = new List<OrderItem>();
            NSArray assets;
            AlbumSubClass subclass;
            switch (folder.AlbumType)
            {
                case AlbumType.Visible:
                    subclass = AlbumSubClass.User;
                    foreach (Photo photo in folder.Items)
                    {
                        if (photo.ItemExists)
                        {
                            // All Visible items get order 0, so after the removed-last rule they
                            // are sorted by IntId alone.
                            objectList.Add(new OrderItem(photo.AutoUID, photo.ItemState, 0, photo.IntId));
                        }
                    }
                    objectList.Sort(OrderItem.Comparer);

                    assets = new NSArray();
                    foreach (OrderItem item in objectList)
                    {
                        assets.Add(item.UID);
                    }
                    if (assets.Count > 0)
                    {
                        return GetAlbumSyncItem(folder.UID, folder.Title, assets, subclass, folder.KeyPhotoId);
                    }
                    break;
                case AlbumType.Smart:
                    subclass = AlbumSubClass.Camera;
                    List<Photo> photos = new List<Photo>();
                    foreach (Photo photo in folder.Items)
                    {
                        if (photo.ItemExists)
                        {
                            photos.Add(photo);
                        }
                    }
                    // Smart albums use the same added-time order as the asset list in
                    // GetPhotoList.
                    photos.Sort(CompareByAddedTime);

                    assets = new NSArray();
                    foreach (Photo photo in photos)
                    {
                        assets.Add(photo.AutoUID);
                    }
                    if (assets.Count > 0)
                    {
                        return GetAlbumSyncItem(folder.UID, folder.Title, assets, subclass, folder.KeyPhotoId);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Reads the album order plist from the device. A missing file, a null plist or any
        /// exception yields null, and exceptions are only logged.
        /// </summary>
        private NSDictionary GetAssetsAlbumOrder()
        {
            NSDictionary result = null;
            try
            {
                string plistPath = assetsAlbumOrder;
                if (this.fileSystem.FileExists(plistPath))
                {
                    var plist = this.fileSystem.ReadPlistFile(plistPath);
                    if (plist != null) result = plist.ContentDict;
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns the order dictionary for one album ID, or null when no order data exists or the
        /// value is not a dictionary.
        /// </summary>
        private NSDictionary GetAlbumAssetsOrder(string albumId)
        {
            object value;
            if (this.assetsAlbumOrderDict != null && this.assetsAlbumOrderDict.TryGetValue(albumId, out value))
            {
                return value as NSDictionary;
            }
            return null;
        }

        /// <summary>
        /// Returns the stored order for an asset. Inside a known order dictionary, a missing asset
        /// gets 0 and so sorts among the first. With no dictionary, every asset gets int.MaxValue,
        /// so the insertion index alone decides.
        /// </summary>
        private int GetAssetOrder(NSDictionary dict, string uuid)
        {
            if (dict != null)
            {
                return dict.TryGetValue<int>(uuid, 0);
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Produces the camera roll album, if it has any assets, followed by each favorite folder
        /// that exists and has both the Users and Visible attributes. Favorite albums are added
        /// even when their asset list is empty.
        /// </summary>
        private List<NSDictionary> GetAlbumList()
        {
            List<NSDictionary> albumList = new List<NSDictionary>();
            PhotoFolder camraRoll = this.photoManager.Folders.LibraryFolder;
            NSDictionary album = GetAlbumSyncInfo(camraRoll);
            if (album != null)
            {
                albumList.Add(album);
            }

            foreach (FavoriteFolder favoriteFolder in this.photoManager.Favorites)
            {
                if (favoriteFolder.ItemExists && (favoriteFolder.Attributes & (FavoriteAttributes.Users | FavoriteAttributes.Visible)) == (FavoriteAttributes.Users | FavoriteAttributes.Visible))
                {
                    NSDictionary assetsAlbumOrder = GetAlbumAssetsOrder(favoriteFolder.UID);

                    List<OrderItem> objectsOrder = new List<OrderItem>();
                    // A SubClass of None is sent as User.
                    AlbumSubClass subclass = (AlbumSubClass)favoriteFolder.SubClass;
                    if (subclass == AlbumSubClass.None)
                    {
                        subclass = AlbumSubClass.User;
                    }
                    int index = 0;
                    foreach (FavoriteItem item in favoriteFolder.Items)
                    {
                        if (item.ItemExists)
                        {
                            // Index starts at 1 and counts only existing items, so it keeps the
                            // folder's own order as the tiebreaker.
                            ++index;
                            string uid;
                            Photo photo;
                            // Members that are queued for re-upload are listed under that photo's
                            // AutoUID rather than the raw media ID.
                            if (this.oldPhotoDict.TryGetValue(item.MediaId, out photo))
                            {
                                uid = photo.AutoUID;
                            }
                            else
                            {
                                uid = item.MediaId;
                            }
                            objectsOrder.Add(new OrderItem(uid, item.ItemState, GetAssetOrder(assetsAlbumOrder, uid), index));
                        }
                    }
                    objectsOrder.Sort(OrderItem.Comparer);

                    NSArray assets = new NSArray();
                    foreach (OrderItem obj in objectsOrder)
                    {
                        assets.Add(obj.UID);
                    }

                    albumList.Add(GetAlbumSyncItem(favoriteFolder.UID, favoriteFolder.Title, assets, subclass, favoriteFolder.KeyPhotoId));
                }
            }
            return albumList;
        }

        /// <summary>
        /// Builds one asset entry. For removed photos, dates that are still zero are first set to
        /// the current time.
        /// </summary>
        private NSDictionary GetPhotoSyncItem(Photo photo)
        {
            NSDictionary dict = new NSDictionary();

            if (photo.ItemState == DataItemState.Removed)
            {
                DateTime now = DateTime.Now;
                if (photo.DateCreated == 0)
                {
                    photo.AddedTime = now;
                }
                if (photo.DateModified == 0)
                {
                    photo.ModifiedTime = now;
                }
            }
            // Both dates are shifted by the same fixed offset of 3061152000 seconds. For example,
            // a DateCreated of 0 is sent as 3061152000, and 100 is sent as 3061152100.
            double exposureDate = photo.DateCreated + 978307200 + 2082844800;
            double modificationDate = photo.DateModified + 978307200 + 2082844800;

            dict.Add("exposureDate", exposureDate);
            dict.Add("modificationDate", modificationDate);
            dict.Add("caption", photo.SynTitle);
            dict.Add("isFavorite", photo.Favorited);
            dict.Add("isVideo", photo.MediaType == MediaType.Video);
            dict.Add("itemType", "Asset");
            dict.Add("latitude", photo.Latitude);
            dict.Add("longitude", photo.Longitude);
            dict.Add("originalFileName", photo.OriginalFileName);
            dict.Add("uuid", photo.AutoUID);
            return dict;
        }

        /// <summary>
        /// Builds one album entry. assetUUIDs is left out when the list is null or empty, and
        /// keyAssetUUID is left out when the key photo ID is empty.
        /// </summary>
        private NSDictionary GetAlbumSyncItem(string uid, string title, NSArray assets, AlbumSubClass subclass, string keyPhotoId)
        {
            NSDictionary dict = new NSDictionary();
            dict.Add("albumName", title);
            if (assets != null && assets.Count > 0)
            {
                dict.Add("assetUUIDs", assets);
            }
            dict.Add("itemType", "Album");
            if (!string.IsNullOrEmpty(keyPhotoId))
            {
                dict.Add("keyAssetUUID", keyPhotoId);
            }
            dict.Add("subclass", (int)subclass);
            dict.Add("uuid", uid);
            return dict;
        }

        /// <summary>
        /// Gets the library UUID. The cache comes first, then the first existing file among the
        /// last-synced plist, the library plist and the UUID plist. Then the connection's
        /// LibraryUUID, and finally a new GUID. Reading the plist can also replace the user agent.
        /// For example, with none of the files present and an empty connection UUID, a new GUID is
        /// generated and cached for the rest of the task.
        /// </summary>
        private string QueryDevicePhotoLibUUID()
        {
            if (string.IsNullOrEmpty(libraryUUID))
            {
                string plistFile = string.Empty;
                if (fileSystem.FileExists(LASTSYNCED_PLIST_PATH))
                {
                    plistFile = LASTSYNCED_PLIST_PATH;
                }
                else if (fileSystem.FileExists(UPLOAD_PHOTOLIB_PLIST_PATH))
                {
                    plistFile = UPLOAD_PHOTOLIB_PLIST_PATH;
                }
                else if (fileSystem.FileExists(LIBRARY_UUID_PLIST_PATH))
                {
                    plistFile = LIBRARY_UUID_PLIST_PATH;
                }
                if (!string.IsNullOrEmpty(plistFile))
                {
                    try
                    {
                        using (Stream stream = fileSystem.OpenRead(plistFile))
                        {
                            NSDictionary plist = NSDictionary.FromStream(stream);
                            if (plist != null)
                            {
                                // A plist without libraryUUID gives an empty string, which lets
                                // the fallbacks below take over; a missing user agent keeps the
                                // current value.
                                libraryUUID = plist.TryGetValue("libraryUUID", string.Empty);
                                iTunesUserAgent = plist.TryGetValue("iTunesUserAgent", iTunesUserAgent);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.Write(ex);
                    }
                }
                if (string.IsNullOrEmpty(libraryUUID))
                {
                    libraryUUID = airTraff.LibraryUUID;
                }
                if (string.IsNullOrEmpty(libraryUUID))
                {
                    libraryUUID = GuidHelper.ToUUIDString(Guid.NewGuid());
                }
            }
            return libraryUUID;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Medias
{
    /// <summary>
    /// Brings the changes of a media library commit onto the device with one AirTraffic sync of
    /// the Media data class: the operations of the transaction tasks (tracks added from a file,
    /// changed or deleted; playlists, video folders and categories) go into the sync plist of the
    /// next free revision, then the media files the device asks for are uploaded. An upload task
    /// completes with its upload; the other tasks are run by the commit with the sync's outcome.
    /// With <c>forceSync</c> the sync is sent even when there is no operation (the device then
    /// rebuilds its library, e.g. after its voice memos were cleared).
    /// </summary>
    internal class MediaSyncTask : AirTraffSyncTask
    {
        private const string SyncPlistDir = "/iTunes_Control/Sync/Media";
        private const string UploadSyncPlist = SyncPlistDir + "/Sync_{0:D8}.plist";
        private const string UploadSyncCig = SyncPlistDir + "/Sync_{0:D8}.plist.cig";
        private const int MaxRevision = 1000000;

        private readonly MediaManageBase manager;
        private readonly bool forceSync;

        public MediaSyncTask(AMDevice device, ICollection<TransactionTask> tasks, MediaManageBase manager, SyncCompletedHandler completed, object userState, bool forceSync)
            : base(device, tasks, AirSyncDataClass.Media, completed, userState)
        {
            this.manager = manager;
            this.forceSync = forceSync;
        }

        /// <summary>The media manager whose library is synced; null when none was given.</summary>
        public MediaManageBase Manager
        {
            get { return this.manager; }
        }

        protected override bool OnWork(object workUserState)
        {
            StepCount = 5;
            if (!AutoRepairDB())
            {
                ErrorText = "The media library of the device is damaged.";
                return false;
            }
            IncStep();

            List<MediaTransactionTask> uploads = new List<MediaTransactionTask>();
            NSArray operations = GetOperations(uploads);
            IncStep();
            if (IsCancelled)
            {
                return false;
            }
            if (operations.Count == 0 && !forceSync)
            {
                return true;
            }

            if (!SendSyncRequest())
            {
                ErrorText = "The device did not allow the media sync.";
                return false;
            }
            bool result = false;
            IAsyncTask syncAllowedTask = SyncAllowedResponse();
            IAsyncTask syncFinishedTask = SyncFinishedResponse(OnSyncFinished, null);
            try
            {
                SendPowerAssertion();
                if (!fileSystem.DirectoryExists(SyncPlistDir))
                {
                    fileSystem.CreateDirectory(SyncPlistDir);
                }
                string plistName = NextSyncPlist();
                if (plistName == null || IsCancelled)
                {
                    SendSyncFailed((int)SyncResult.Failed);
                    return false;
                }
                NSDictionary syncPlist = new NSDictionary();
                syncPlist.Add("operations", operations);
                syncPlist.Add("revision", syncRevision);
                syncPlist.Add("timestamp", DateTime.Now);
                byte[] plist = syncPlist.ToPlist();
                SendPlist(fileSystem, plistName, plist);
                byte[] cig = AirTraff.CalcHashCig(plist);
                if (cig != null)
                {
                    SendPlist(fileSystem, string.Format(CultureInfo.InvariantCulture, UploadSyncCig, syncRevision), cig);
                }
                if (Loger.Contain(LogLevel.Debug))
                {
                    Loger.WriteLine("Media SendMetadataSync = " + syncPlist.ToString(), LogLevel.Debug);
                }
                IncStep();

                if (SendMetadataSyncFinished())
                {
                    while (CanContinue && airTraff.Started && !assetWaiter.SyncCompleted)
                    {
                        NSDictionary manifest = assetWaiter.WaitOneAssetManifest();
                        if (manifest != null)
                        {
                            SendPowerAssertion();
                            SendAssets(uploads, manifest);
                        }
                    }
                    result = assetWaiter.SyncFinished;
                }
                IncStep();
            }
            catch (Exception ex)
            {
                Loger.Write("Media sync error", ex);
                Error = ex;
                ErrorText = ex.Message;
                SendSyncFailed((int)SyncResult.Failed);
            }
            finally
            {
                if (IsCancelled)
                {
                    SendSyncFailed((int)SyncResult.Failed);
                }
                WaitTaskDone(syncAllowedTask);
                syncAllowedTask.Cancel();
                syncFinishedTask.Cancel();
                IncStep();
            }
            return result;
        }

        /// <summary>
        /// When the device fails the sync, the transaction tasks not done yet are cancelled.
        /// </summary>
        private void OnSyncFinished(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Failed)
            {
                IsSuccess = false;
                foreach (TransactionTask t in tasks)
                {
                    if (!t.IsCompleted)
                    {
                        t.Cancel();
                    }
                }
            }
        }

        protected override void OnCanceling(EventArgs e)
        {
            foreach (TransactionTask t in tasks)
            {
                t.Cancel();
            }
        }

        /// <summary>
        /// The first revision from 1 whose sync plist the device does not have yet; null when all
        /// are taken or the task is cancelled.
        /// </summary>
        private string NextSyncPlist()
        {
            for (syncRevision = 1; syncRevision < MaxRevision && !IsCancelled; syncRevision++)
            {
                string name = string.Format(CultureInfo.InvariantCulture, UploadSyncPlist, syncRevision);
                if (!fileSystem.FileExists(name))
                {
                    return name;
                }
            }
            return null;
        }

        /// <summary>
        /// The operations of the tasks not cancelled. A media upload first reads its file's
        /// metadata (a file that cannot be read fails its task and is left out) and is then listed
        /// in <paramref name="uploads"/>.
        /// </summary>
        private NSArray GetOperations(List<MediaTransactionTask> uploads)
        {
            NSArray operations = new NSArray();
            foreach (TransactionTask task in tasks)
            {
                if (task.IsCancelled || task.IsCompleted)
                {
                    continue;
                }
                MediaTransactionTask upload = task as MediaTransactionTask;
                if (upload != null)
                {
                    MediaUploadTask mediaUpload = upload as MediaUploadTask;
                    bool loaded;
                    if (mediaUpload != null)
                    {
                        loaded = mediaUpload.LoadInfo();
                    }
                    else
                    {
                        if (upload.Operation == null)
                        {
                            upload.InitOperations();
                        }
                        loaded = true;
                    }
                    if (!loaded || upload.Operation == null)
                    {
                        upload.ErrorText = "Invalid media file.";
                        upload.FireCompleted(false);
                        continue;
                    }
                    operations.Add(upload.Operation);
                    uploads.Add(upload);
                    continue;
                }
                NSDictionary operation = GetOperation(task);
                if (operation != null)
                {
                    operations.Add(operation);
                }
            }
            return operations;
        }

        /// <summary>
        /// The operation of a task that uploads nothing: delete_&lt;class&gt; with the item's
        /// id, or insert_/update_&lt;class&gt; with the item's data. Null for a task whose item
        /// class is not known, and for a system video folder (the video manager's category
        /// folders, which are no playlists of the device).
        /// </summary>
        private static NSDictionary GetOperation(TransactionTask task)
        {
            object data = task.DataItem;
            VideoFolder videoFolder = data as VideoFolder;
            if (videoFolder != null && (videoFolder.Kind == MediaFolderKind.System || videoFolder.Kind == MediaFolderKind.Smart))
            {
                return null;
            }
            string className = task.ItemClassName;
            if (string.IsNullOrEmpty(className))
            {
                if (data is PlayableMedia)
                {
                    className = PlayableMedia.TrackClassName;
                }
                else if (data is Playlist || data is VideoFolder)
                {
                    className = Playlist.ContainerClassName;
                }
                else
                {
                    return null;
                }
            }
            long pid;
            try
            {
                pid = Convert.ToInt64(task.ItemId, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
            NSDictionary op = new NSDictionary();
            switch (task.Action)
            {
                case SyncItemAction.Delete:
                    op.Add("operation", "delete_" + className);
                    op.Add("pid", pid);
                    return op;
                case SyncItemAction.Add:
                case SyncItemAction.Modify:
                case SyncItemAction.AddOrModify:
                    break;
                default:
                    return null;
            }
            bool adding = task.Action == SyncItemAction.Add
                || (task.Action == SyncItemAction.AddOrModify && data is IDataItem && ((IDataItem)data).ItemState == DataItemState.Added);
            NSDictionary item = GetItem(data);
            if (item == null)
            {
                return null;
            }
            op.Add("operation", (adding ? "insert_" : "update_") + className);
            op.Add("pid", pid);
            op.Add("item", item);
            Playlist playlist = data as Playlist;
            if (playlist != null)
            {
                NSArray members = new NSArray();
                foreach (PlaylistItem member in playlist.Items)
                {
                    members.Add(member.MediaId);
                }
                op.Add("items", members);
            }
            return op;
        }

        /// <summary>The "item" of an insert or update operation: the item's data.</summary>
        private static NSDictionary GetItem(object data)
        {
            NSDictionary item = new NSDictionary();
            PlayableMedia media = data as PlayableMedia;
            if (media != null)
            {
                PlayableMedia.MediaRecord record = media.Record;
                if (!string.IsNullOrEmpty(record.Title))
                {
                    item.Add("title", record.Title);
                }
                item.Add("date_modified", media.ModifiedTime);
                MediaTransactionTask.AddMetadata(item, record);
                return item;
            }
            Playlist playlist = data as Playlist;
            if (playlist != null)
            {
                item.Add("name", playlist.Title ?? string.Empty);
                return item;
            }
            VideoFolder folder = data as VideoFolder;
            if (folder != null)
            {
                item.Add("name", folder.Title ?? string.Empty);
                return item;
            }
            MusicCategory category = data as MusicCategory;
            if (category != null)
            {
                item.Add("name", category.Title ?? string.Empty);
                return item;
            }
            return null;
        }

        /// <summary>
        /// Uploads the media the manifest asks for; every asset asked for and not sent is
        /// reported to the device as a file error, so it does not wait for it.
        /// </summary>
        private int SendAssets(List<MediaTransactionTask> uploads, NSDictionary manifest)
        {
            int count = 0;
            Dictionary<string, MediaAssetPart> assets = ParseMediaAssetManifest(manifest);
            foreach (MediaTransactionTask upload in uploads)
            {
                if (IsCancelled || !airTraff.Started)
                {
                    break;
                }
                MediaAssetPart part;
                if (!upload.IsCancelled && !upload.IsCompleted && assets.TryGetValue(upload.SyncId, out part))
                {
                    if (UploadAsset(upload, part))
                    {
                        count++;
                    }
                }
            }
            foreach (KeyValuePair<string, MediaAssetPart> pair in assets)
            {
                if (IsCancelled || !airTraff.Started)
                {
                    break;
                }
                if (!pair.Value.sended)
                {
                    SendFileError(pair.Key, pair.Value.dataClass, -1);
                    pair.Value.sended = true;
                }
            }
            return count;
        }

        private bool UploadAsset(MediaTransactionTask upload, MediaAssetPart part)
        {
            bool result = upload.Upload(device, OnUploadProgressChanged);
            if (result)
            {
                result = SendAssetCompleted(part.assetID, part.dataClass, upload.DestPath);
            }
            else
            {
                SendFileError(part.assetID, part.dataClass, -1);
            }
            upload.FireCompleted(result);
            part.sended = true;
            return result;
        }
    }
}

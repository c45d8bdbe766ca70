/*
 * Uploads one media file to the device as part of LibrarySyncTask. The source is either a caller's
 * stream or a file opened lazily from sourcePath. Upload binds a device and copies the source into
 * a temporary path named after the item id. Afterwards it always releases the device, the progress
 * handler and an owned stream. The task also supplies the insert_track operation that announces
 * the item in the sync plist.
 */
using System;
using System.IO;
using System.ComponentModel;

using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols {
    class LibraryUploadTask : TransactionTask {
        protected Stream sourceStream;
        /// <summary>
        /// When true, CloseSourceStream disposes the stream; a caller-owned stream is left open.
        /// </summary>
        protected bool ownedStream;

        private string sourcePath;
        private string destPath;
        private NSDictionary addMediaOperation;
        protected AMDevice device;

        public LibraryUploadTask(string sourcePath, string destPath, SyncCompletedHandler completed, object userState) // path
            : base(IOSUtils.GenerateRandomLongId(), null, null, completed, userState, null, SyncItemAction.AddOrModify) {
            this.sourcePath = sourcePath;
            this.ownedStream = true;
            this.destPath = destPath;

            ItemClassName = "track";
        }

        public LibraryUploadTask(string sourcePath, string destPath)
            : this(sourcePath, destPath, null, null) {
        }

        public LibraryUploadTask(string sourcePath, string destPath, SyncCompletedHandler completed)
            : this(sourcePath, destPath, completed, null) {
        }

        public LibraryUploadTask(Stream sourceStream, bool ownedStream, string destPath, SyncCompletedHandler completed, object userState)
            : base(IOSUtils.GenerateRandomLongId(), null, null, completed, userState, null, SyncItemAction.AddOrModify) {
            this.sourceStream = sourceStream;
            this.ownedStream = ownedStream;
            this.destPath = destPath;

            ItemClassName = "track";
        }

        protected void CloseSourceStream() {
            Stream s = this.sourceStream;
            if (s != null && this.ownedStream) {
                s.Dispose();
                // Cleared so that a path-based task reopens the file through SourceStream on a
                // later access.
                this.sourceStream = null;
            }
        }

        /// <summary>
        /// 直接调用上传方法
        /// </summary>
        /// <param name="device">设备</param>
        /// <param name="progressChanged">进度事件</param>
        /// <returns></returns>
        internal bool Upload(AMDevice device, ProgressChangedEventHandler progressChanged) {
            // A task cancelled before upload returns false without touching the device or the
            // stream.
            if (IsCancelled) {
                return false;
            }
            this.ProgressChanged += (ProgressChangedEventHandler)progressChanged;
            // device is set only for the OnWork call. An exception is written to trace and
            // reported through DoComplete(false) instead of propagating.
            try {
                this.device = device;
                return OnWork(WorkUserState);
            }
            catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.Write(ex.StackTrace);

                DoComplete(false, ex);
                return false;
            }
            finally {
                this.device = null;
                this.ProgressChanged -= (ProgressChangedEventHandler)progressChanged;
                this.CloseSourceStream();
            }
        }

        /// <summary>
        /// Without a device nothing is copied and the copy result is false. A failed or cancelled
        /// copy deletes the temp file. base.OnWork still runs and is and-ed in, so both must
        /// succeed.
        /// </summary>
        protected override bool OnWork(object workUserState) {
            bool bRet = false;
            if (device != null) {
                string tempUploadPath = TempUploadPath;
                AFCFileService fs = device.FileService;
                if (!IsCancelled) {
                    using (Stream destStream = fs.Create(tempUploadPath)) {
                        bRet = CopyStream(SourceStream, destStream);
                    }
                }
                if (!bRet) {
                    fs.DeleteFile(tempUploadPath);
                }
            }
            bRet &= base.OnWork(workUserState);
            return bRet;
        }

        protected bool CopyStream(Stream sourceStream, Stream destStream) {
            int bufferSize = 1048576;
            if (sourceStream.CanSeek) {
                // Buffer is 5% of the length rounded down to 4096 bytes, clamped to 1–2 MiB. A 10
                // MiB file gives 524288, raised to 1048576; a 100 MiB file gives 5242880, capped
                // at 2097152. Unseekable streams use 1 MiB.
                bufferSize = Math.Max(bufferSize, Math.Min(2097152, ((int)(sourceStream.Length / 20 /*5%为一步*/ / 4096)) * 4096));
            }
            AsyncTask t = StreamHelper.CopyToAsync(sourceStream, destStream, bufferSize);
            return this.ExecuteTask(t, 1);
        }

        #region MIX3 and NSDictionary
        /// <summary>
        /// Builds the insert_track operation with this task's id as pid, a song flag, the creation
        /// time set to now, and fixed title and kind values.
        /// </summary>
        private NSDictionary AddMedia() {
            NSDictionary plist = new NSDictionary();

            NSDictionary avformat_info = new NSDictionary();
            NSDictionary item = new NSDictionary();
            NSDictionary item_stats = new NSDictionary();
            NSDictionary location = new NSDictionary();

            plist["avformat_info"] = avformat_info;
            plist["item"] = item;
            plist["item_stats"] = item_stats;
            plist["location"] = location;

            plist.Add("operation", "insert_track");
            plist["pid"] = ItemId;

            item["is_song"] = true;
            item["artwork_cache_id"] = 0;
            item["date_created"] = DateTime.Now;
            item.Add("title", "dummy");

            location.Add("kind", "MPEG Audio");
            return plist;
        }
        #endregion

        /// <summary>
        /// Built on first access and cached, so every read returns the same dictionary.
        /// </summary>
        public NSDictionary AddMediaOperation {
            get {
                if (this.addMediaOperation == null) {
                    this.addMediaOperation = AddMedia();
                }
                return this.addMediaOperation;
            }
        }

        /// <summary>
        /// On first access, opens sourcePath read-only while allowing other writers, and takes
        /// ownership so that Upload disposes it.
        /// </summary>
        public Stream SourceStream {
            get {
                if (this.sourceStream == null && !string.IsNullOrEmpty(sourcePath)) {
                    this.sourceStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    this.ownedStream = true;
                }
                return this.sourceStream;
            }
        }

        /// <summary>
        /// Hides the base ItemId with a long cast.
        /// </summary>
        public long ItemId {
            get {
                return (long)base.ItemId;
            }
        }

        /// <summary>
        /// For example, an id of 42 gives /Airlock/Media/42.
        /// </summary>
        public string TempUploadPath {
            get {
                return System.IO.UnixPath.Combine(LibrarySyncTask.MEDIA_UPLOAD_DIR, base.ItemId.ToString());
            }
        }

        public string DestPath {
            get {
                return destPath;
            }
        }
    }//end class LibraryUploadTask
}

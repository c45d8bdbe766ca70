using System;
using System.ComponentModel;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// A transaction task that brings one file onto the device during an AirTraffic sync: when
    /// the device asks for the asset, the sync task calls Upload with the device, and the subclass
    /// copies the file in OnWork and sets DestPath, the path the device is told the asset is at.
    /// </summary>
    internal abstract class UploadTransactionTask : TransactionTask
    {
        /// <summary>
        /// The names of the steps an upload task reports (OnStepChanging/OnStepChanged).
        /// </summary>
        public static class Steps
        {
            /// <summary>Reading the file's information before the sync metadata is sent.</summary>
            public const string LoadInfo = "LoadInfo";

            /// <summary>Copying the file onto the device.</summary>
            public const string Upload = "Upload";
        }

        /// <summary>The device while Upload runs, otherwise null.</summary>
        protected AMDevice device;
        private readonly IFileProvider source;
        private string destPath;

        protected UploadTransactionTask(object itemId, IDataItem dataItem, AsyncTaskWorkCallback workCallback, IFileProvider source, SyncCompletedHandler completed, object userState, SyncItemCompletedHandler itemCompleted, SyncItemAction action)
            : base(itemId, dataItem, workCallback, completed, userState, itemCompleted, action)
        {
            this.source = source;
        }

        /// <summary>The file to upload.</summary>
        public IFileProvider Source
        {
            get { return this.source; }
        }

        /// <summary>
        /// The device path of the uploaded asset, told to the device when the asset is complete.
        /// </summary>
        public string DestPath
        {
            get { return this.destPath; }
            set { this.destPath = value; }
        }

        /// <summary>
        /// Uploads the file: OnUploading and OnWork run with the device set, and the device is
        /// cleared afterwards, even on failure. The progress handler is attached for this call
        /// only. A failure completes the task with its error.
        /// </summary>
        internal bool Upload(AMDevice device, ProgressChangedEventHandler progressChanged)
        {
            if (IsCancelled)
            {
                return false;
            }
            if (progressChanged != null)
            {
                this.ProgressChanged += progressChanged;
            }
            try
            {
                this.device = device;
                OnStepChanging(Steps.Upload, TaskStep.None);
                OnUploading(device);
                bool ok = OnWork(WorkUserState);
                OnStepChanged(Steps.Upload, null, ok ? TaskCompletedStatus.Success : TaskCompletedStatus.Failed);
                return ok;
            }
            catch (Exception ex)
            {
                Loger.Write("Upload error", ex);
                DoComplete(false, ex);
                return false;
            }
            finally
            {
                this.device = null;
                if (progressChanged != null)
                {
                    this.ProgressChanged -= progressChanged;
                }
            }
        }

        /// <summary>
        /// Called by Upload with the device set, before OnWork: the place for files that go with
        /// the asset.
        /// </summary>
        protected virtual void OnUploading(AMDevice device)
        {
        }

        /// <summary>
        /// Copies the stream with a buffer of 5% of the source (1 to 2 MiB), as a sub-task of
        /// this one so that cancelling this task stops the copy.
        /// </summary>
        protected bool CopyStream(Stream sourceStream, Stream destStream)
        {
            int bufferSize = 1048576;
            if (sourceStream.CanSeek)
            {
                bufferSize = Math.Max(bufferSize, Math.Min(2097152, ((int)(sourceStream.Length / 20 / 4096)) * 4096));
            }
            AsyncTask t = StreamHelper.CopyToAsync(sourceStream, destStream, bufferSize);
            return this.ExecuteTask(t, 1);
        }
    }
}

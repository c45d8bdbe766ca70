/*
 * Wraps an upload transaction so it runs as an asynchronous task, logging its start and elapsed
 * seconds at warning level. The constructor sets only the upload task. Callers must assign device
 * and progressChanged on the public fields before the work runs, because OnWork passes them
 * straight to Upload.
 */
using System.ComponentModel;
using System.Diagnostics;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    internal class WrapUploadTask : AsyncTask
    {
        public UploadTransactionTask uploadTask;
        public AMDevice device;
        public ProgressChangedEventHandler progressChanged;
        public object assetPart;
        public WrapUploadTask(UploadTransactionTask uploadTransactionTask, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.uploadTask = uploadTransactionTask;
        }

        protected override bool OnWork(object workUserState)
        {
            Loger.Warn("WrapUploadTask start." + uploadTask.Source.GetFileName());
            Stopwatch sw = Stopwatch.StartNew();
            // The upload's own result becomes the task result.
            var result = uploadTask.Upload(device, progressChanged);
            sw.Stop();
            Loger.Warn("WrapUploadTask cost TotalSeconds:" + sw.Elapsed.TotalSeconds);
            return result;
        }

    }
}

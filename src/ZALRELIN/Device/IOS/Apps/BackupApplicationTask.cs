/*
 * Backs up one installed iOS app and passes the archive to a file consumer supplied by the caller.
 * BackupAppTask builds the archive on the device; when that succeeds and the archive path exists,
 * FileManager.GetFile delivers it into source.
 */
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Apps
{
    class BackupApplicationTask : AsyncTask
    {
        private iOSAppItem appItem;
        private IFileConsumer source;

        public BackupApplicationTask(iOSAppItem appItem, IFileConsumer source, 
            SyncCompletedHandler completed, object userState)
            :base(completed, userState)
        {
            this.appItem = appItem;
            this.source = source;
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = false;
            BackupAppTask archiver = new BackupAppTask(appItem.Owner.Device.BaseDevice, appItem.PackageName, null, null);
            // If the archive step fails, result stays false and no error is set here.
            if (ExecuteTask(archiver, 0.5))
            {
                string path = archiver.AppArchivesPath;
                if (appItem.Owner.Device.FileManager.Exists(path))
                {
                    IAsyncTask task = appItem.Owner.Device.FileManager.GetFile(path, source, null, null);
                    result = ExecuteTask(task, 0.5);
                }
                else
                {
                    // A missing archive is recorded as a not-found error, with its code copied
                    // into ErrorCode, and the task returns false.
                    MobileFileNotFoundException exception = new MobileFileNotFoundException(path);
                    this.Error = exception;
                    this.ErrorCode = (int)exception.ErrorCode;
                }
            }

            return result;
        }
    }
}

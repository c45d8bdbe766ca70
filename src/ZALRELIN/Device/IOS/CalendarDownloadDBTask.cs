/*
 * Makes sure a non-empty, recent local copy of the calendar database exists, downloading it only
 * when needed, and records the file's size on the owner.
 */
using System;
using System.IO;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    class CalendarDownloadDBTask : CalendarDBTask
    {
        private SyncLoadKind loadKind;
        private DateTime parentTaskStartTime;
        
        public CalendarDownloadDBTask(CalendarManager owner, SyncLoadKind loadKind, DateTime parentTaskStartTime, SyncCompletedHandler completed, object userState)
            : base(owner, completed, userState)
        {
            this.loadKind = loadKind;
            this.parentTaskStartTime = parentTaskStartTime;
        }

        protected override bool OnWork(object workUserState)
        {
            bool needDownload;
            FileInfo f = new FileInfo(CalendarDBPath);
            if (f.Exists && f.Length > 0)
            {
                //检查最后更新时间是否低于手机备份的时间
                needDownload = f.LastWriteTime < parentTaskStartTime - TimeSpan.FromSeconds(10);                
            }
            else
            {//不存在必须下载
                needDownload = true;
            }

            bool done = !needDownload;
            if (needDownload)
            {
                AMDevice device = this.Owner.Device.BaseDevice;
                string tempFolder = PathUtils.Combine(IOSConfig.LocalTempPath, device.UDID);
                GetUserDatabasesTask task = new GetUserDatabasesTask(this.Owner.Device, AMDeviceResKey.IOS_CALENDAR, tempFolder, null, null);
                done = ExecuteTask(task, null, default(TaskStep), 1);                
                // Refresh is needed because FileInfo caches Exists and Length from the moment they
                // were first read.
                f.Refresh();
            }

            if (done && f.Exists)
            {
                this.Owner.DBSize = f.Length;
            }

            // Success requires the download step to be done or skipped, and the file to exist and
            // be non-empty.
            bool downloaded = done && f.Exists && f.Length > 0;
            return downloaded;
        }
    }
}

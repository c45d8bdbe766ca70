/*
 * Prepares the WeChat databases for the other WeChat tasks and records the paths of the contact,
 * thread and message databases and of the account head image. The work runs under the manager's
 * Threads lock. GetUserDatabasesTask fills a per-device temp folder, and then a WeChatMsgDB opened
 * on the device backup supplies the paths. Callers run this as a subtask and read the path
 * properties afterwards; the task succeeds when that database exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.WeChat
{
    internal sealed class LoadWeChatDBTask : AsyncTask
    {
        private WeChatManager owner;
        private string wechatthreaddbPath, wechatmsgdbpath, wechatcontactpath, accountimagepath;
        string accountdir;
        public LoadWeChatDBTask(WeChatManager owner, string accdir, SyncCompletedHandler completed, object userState)
            :base(completed, userState)
        {
            this.owner = owner;
            this.accountdir = accdir;

        }

        protected override bool OnWork(object workUserState)
        {
            bool success = false;

            lock (((ICollection)owner.Threads).SyncRoot)
            {
                StepCount = 1;

                IOSDevice Device = owner.Device;
                AMDevice baseDevice = Device.BaseDevice;
                int accessedDBType = 0;
                bool isPasswordSet = false;

                success = (accessedDBType & (isPasswordSet ? 1 : 0)) != 0;

                if (accessedDBType == 0 || !isPasswordSet)
                {
                    // The temp folder is keyed by the device UDID, so different devices get
                    // separate folders.
                    string localPath = PathUtils.Combine(IOSConfig.LocalTempPath, baseDevice.UDID);
                    var getuserDBTask = new GetUserDatabasesTask(owner.Device, AMDeviceResKey.WeChat, localPath, null, null);
                    // The copy step gets all of this task's progress weight; if it fails, no path
                    // is assigned and the task returns false.
                    if (ExecuteTask(getuserDBTask, null, TaskStep.Progress, 1))
                    {
                        using (WeChatMsgDB weChatdb = new WeChatMsgDB(Device.BackupInfo, false))
                        {
                            wechatcontactpath = weChatdb.ContactPath;
                            wechatthreaddbPath = weChatdb.ThreadDBPath;
                            wechatmsgdbpath = weChatdb.MsgDBPath;
                            accountimagepath = weChatdb.AccountHeadImage;
                            // Success follows the database's existence, even though the paths
                            // above were already copied from it.
                            success = weChatdb.Exists;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Each path property stays null until OnWork's copy step has succeeded.
        /// </summary>
        public string WeChatThreadDBPath
        {
            get { return wechatthreaddbPath; }
        }

        public string WeChatContactPath
        {
            get { return wechatcontactpath; }
        }

        public string WeChatMsgDBPath
        {
            get { return wechatmsgdbpath; }
        }

        public string AccountHeadImage
        {
            get { return accountimagepath; }
        }
    }
}

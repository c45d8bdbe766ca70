/*
 * Refreshes the WeChat message count held in a thread list's statistics item without loading any
 * threads. It first runs LoadWeChatDBTask to prepare the databases. It then opens WeChatMsgDB on
 * the device backup, stores the message count in StatItem, clears its dirty flag and reports all
 * remaining progress in one step.
 */
using System;
using System.Data.SQLite;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.WeChat
{
    internal sealed class LoadWeChatStatTask : AsyncTask
    {
        WeChatThreadList owner;
        bool forceReload;

        public LoadWeChatStatTask(WeChatThreadList owner, bool forceReload, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.forceReload = forceReload;
        }

        protected override bool OnWork(object workUserState)
        {
            bool success = false;
            IOSDevice Device = owner.Owner.Device;
            AMDevice baseDevice = Device.BaseDevice;
            LoadWeChatDBTask task = new LoadWeChatDBTask(owner.Owner, owner.Owner.AccountDir, null, null);
            // Unlike the list loads, this takes no collection lock and leaves the list's SyncState
            // unchanged.
            if (ExecuteTask(task, null, TaskStep.Progress, RemainWeight - 0.1))
            {
                success = LoadWeChatCount(Device, RemainWeight);
            }

            return success;
        }

        private bool LoadWeChatCount(IOSDevice device, double weight)
        {
            bool success = false;
            // The lock is held through the count query and released in finally even if the query
            // throws.
            device.BaseDevice.BeginLockRes(AMDeviceResKey.Sms);
            try
            {
                using (WeChatMsgDB weChatdb = new WeChatMsgDB(device.BackupInfo))
                {
                    // When the database does not exist, StatItem keeps its old values and the task
                    // returns false.
                    if (weChatdb.Exists)
                    {
                        int msgCount = weChatdb.GetMsgCount();

                        var statItem = owner.StatItem;
                        statItem.Count = msgCount;
                        statItem.IsDirtied = false;

                        OnStepChanged(weight);

                        success = true;
                    }
                }
            }
            finally
            {
                device.BaseDevice.EndLockRes(AMDeviceResKey.Sms);
            }
            return success;
        }
    }
}

/*
 * Fills a WeChat attachment list from the local WeChat message database for the message that owns
 * the list. OnWork marks the list as Getting. While holding the lock on the manager's thread
 * collection, it clears the list, runs LoadWeChatDBTask for the account directory and, if that
 * succeeds, reads the attachments. The list ends as Loaded or Empty, and base.OnWork runs only
 * after success.
 */
using System.Collections;
using System.Collections.Generic;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.WeChat
{
    /// <summary>
    /// Load WeChat attachment list.
    /// </summary>
    sealed class LoadWeChatAttachmentListTask : AsyncTask
    {
        WeChatAttachmentList owner;
        MobileResLoadWay loadWay;
        public LoadWeChatAttachmentListTask(WeChatAttachmentList owner, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadWay = loadWay;
        }

        protected override bool OnWork(object workUserState)
        {
            owner.SyncState = ZALRELIN.Device.SyncState.Getting;

            bool isSucceed = false;
            // The manager is reached through the list's message, that message's thread and the
            // thread's owner.
            WeChatManager weChatMgr = owner.SmsItem.Thread.Owner;
            IOSDevice device = weChatMgr.Device;

            // Locking the thread collection's SyncRoot means no other code that takes the same
            // lock can run while the list is cleared and refilled.
            lock (((ICollection)device.WeChatManager.Threads).SyncRoot)
            {
                owner.ListClear();
                LoadWeChatDBTask loadWeChatDB = new LoadWeChatDBTask(weChatMgr, weChatMgr.AccountDir, null, null);
                // The database load gets RemainWeight minus 0.2 of the progress. For example, with
                // RemainWeight at 1.0 it gets 0.8.
                if (ExecuteTask(loadWeChatDB, null, TaskStep.Get, RemainWeight - 0.2))
                {
                    isSucceed = LoadAttachments(device, RemainWeight);
                }
                if (isSucceed)
                {
                    owner.SyncState = SyncState.Loaded;
                }
                else
                {
                    owner.SyncState = SyncState.Empty;
                }
            }
            return isSucceed && base.OnWork(workUserState);

        }

        bool LoadAttachments(IOSDevice device, double weight)
        {
            bool isSucceed = false;
            AMDevice baseDevice = device.BaseDevice;
            // The file relay resource stays locked for the whole read and is released in finally,
            // even if opening or reading the database throws.
            baseDevice.BeginLockRes(AMDeviceResKey.FileRelay);
            try
            {
                using (WeChatMsgDB db = new WeChatMsgDB(device.BackupInfo, false))
                {
                    if (db.Exists)
                    {
                        foreach (BaseWeChatAttachmentRecord smsRecord in db.GetAttachments(this.owner.SmsItem))
                        {
                            WeChatAttachment sms = new WeChatAttachment(this.owner.SmsItem, smsRecord);

                            owner.ListAdd(sms);
                            sms.AcceptChanges();
                        }
                        // A database that exists but has no attachments for this message still
                        // counts as success. Only a missing database returns false.
                        isSucceed = true;
                    }
                }
            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.FileRelay);
            }
            return isSucceed;
        }
    }
}

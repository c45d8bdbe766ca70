/*
 * Loads WeChat chat threads, with their messages and attachments, from the device backup into a
 * thread list. The list is marked Busy first. Then, under the manager's Threads lock, the list is
 * cleared, LoadWeChatDBTask runs, and every thread record is turned into a thread whose messages
 * and attachments are built before the thread joins the list. The list's StatItem also receives
 * the message count, and the list ends Synced or SyncFailed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using ZALRELIN.Device.Base;
using System.Data.SQLite;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.WeChat
{
    internal sealed class LoadWeChatThreadListTask : AsyncTask
    {
        WeChatThreadList owner;
        private MobileResLoadWay loadWay;

        public LoadWeChatThreadListTask(WeChatThreadList owner, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadWay = loadWay;
        }

        protected override bool OnWork(object workUserState)
        {
            owner.SyncState = SyncState.Busy;
            bool success = false;
            IOSDevice Device = owner.Owner.Device;
            AMDevice baseDevice = Device.BaseDevice;
            
            // Unlike the contact load, there is no early return for a list that is already Synced:
            // every run clears and reloads the list.
            lock (((ICollection)Device.WeChatManager.Threads).SyncRoot)
            {
                owner.ListClear();
                LoadWeChatDBTask task = new LoadWeChatDBTask(owner.Owner, owner.Owner.AccountDir, null, null);
                // The database subtask reports RemainWeight minus 0.2, and the thread read gets
                // whatever remains after it.
                if (ExecuteTask(task, null, TaskStep.Progress, RemainWeight - 0.2))
                {
                    var mobileBackup = Device.BackupInfo;
                    success = LoadWeChat(Device, mobileBackup, RemainWeight);
                }

                if (success)
                {
                    owner.SyncState = SyncState.Synced;
                }
                else
                {
                    owner.SyncState = SyncState.SyncFailed;
                }
            }
            return success && base.OnWork(workUserState);
        }

        /// <summary>
        /// Reads everything in one WeChatMsgDB session under the WeChat resource lock. Returns
        /// false only when the database is missing; exceptions pass through the finally block that
        /// releases the lock.
        /// </summary>
        private bool LoadWeChat(IOSDevice device, IIOSBackupStorage backupInfo, double weight)
        {
            bool success = false;
            AMDevice baseDevice = device.BaseDevice;

            baseDevice.BeginLockRes(AMDeviceResKey.WeChat);
            try
            {
                using (WeChatMsgDB weChatdb = new WeChatMsgDB(backupInfo))
                {
                    if (weChatdb.Exists)
                    {
                        int threadCount = weChatdb.GetChatCount();
                        int msgCount = weChatdb.GetMsgCount();
                        var statItem = owner.StatItem;
                        statItem.Count = msgCount;
                        statItem.IsDirtied = false;

                        OnStepChanged(0.05 * weight);

                        // GetThreads runs once, but GetItems runs per thread and GetAttachments
                        // per message, so the number of queries grows with the number of messages.
                        var t = weChatdb.GetThreads();

                        OnStepChanged(0.05 * weight);

                        weight -= 0.1;

                        // Progress uses one unit per message plus two per thread (one after its
                        // messages are fetched, one after it is added): weight 0.5 with 10 threads
                        // and 80 messages gives (0.5 - 0.1) / (80 + 20) = 0.004 per unit.
                        double threadWeight = weight / (msgCount + (threadCount * 2));

                        int attachmentCount = 0;

                        foreach (var item in t)
                        {
                            WeChatThread thread = new WeChatThread(owner.Owner, item);
                            var items = weChatdb.GetItems(thread);

                            OnStepChanged(threadWeight);

                            int count = 0;
                            foreach (var item1 in items)
                            {
                                WeChatMsgItem msgItem = new WeChatMsgItem(thread, item1);
                                foreach (var attachmentRecord in weChatdb.GetAttachments(msgItem))
                                {
                                    // Attachment records with neither a path nor a preview path
                                    // are dropped; the message itself is still kept.
                                    if (!string.IsNullOrEmpty(attachmentRecord.path) || !string.IsNullOrEmpty(attachmentRecord.previewPath))
                                    {
                                        WeChatAttachment attachment = new WeChatAttachment(msgItem, attachmentRecord);
                                        msgItem.Attachments.ListAdd(attachment);
                                        attachment.AcceptChanges();
                                    }
                                }
                                thread.Items.ListAdd(msgItem);
                                msgItem.AcceptChanges();

                                OnStepChanged(threadWeight);

                                count++;
                            }
                            // A thread joins the list only after all its messages are built, and
                            // its Items list is marked Synced because it was filled here.
                            owner.ListAdd(thread);
                            thread.AcceptChanges();
                            thread.Items.SyncState = SyncState.Synced;
                            attachmentCount += count;

                            OnStepChanged(threadWeight);

                        }

                        success = true;

                    }
                }

            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.WeChat);
            }

            return success;
        }
    }
}

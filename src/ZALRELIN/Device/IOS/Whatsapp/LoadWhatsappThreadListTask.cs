/*
 * Loads WhatsApp threads, messages and attachments from the device backup into a thread list. When
 * the load way includes Deleted and the device runs an iOS major version below 12, it also scans
 * the backup for deleted chats. Under the manager's Threads lock it clears the list, runs
 * LoadWhatsappDBTask, reads the existing records, optionally runs WhatsappDBRecoveryTask, and sets
 * Synced or SyncFailed from the existing-record read alone. On a first load it also collects every
 * attachment path into the manager's attachmentFiles list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Whatsapp
{
    internal sealed class LoadWhatsappThreadListTask : AsyncTask
    {
        WhatsappThreadList owner;
        private MobileResLoadWay loadWay;

        public LoadWhatsappThreadListTask(WhatsappThreadList owner, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadWay = loadWay;
        }

        protected override bool OnWork(object workUserState)
        {
            bool success = false;
            owner.SyncState = SyncState.Busy;
            IOSDevice Device = owner.Owner.Device;
            AMDevice baseDevice = Device.BaseDevice;

            lock (((ICollection)Device.WhatsappManager.Threads).SyncRoot)
            {
                owner.ListClear();
                LoadWhatsappDBTask task = new LoadWhatsappDBTask(owner.Owner, true, null, null);
                // The progress is split in stages: the database task gets RemainWeight minus 0.2,
                // the existing read gets RemainWeight minus 0.1 of what is left, and recovery gets
                // the remainder after that.
                if (ExecuteTask(task, null, TaskStep.Progress, RemainWeight - 0.2))
                {
                    success = LoadExists(baseDevice, RemainWeight - 0.1);

                    // Recovery runs only after the database task succeeded, and its result affects
                    // neither success nor SyncState.
                    if (MobileResLoadWayHelper.IsInclude(loadWay, MobileResLoadWay.Deleted))
                    {
                        if (Device.DeviceInfo.OSVersionCode.Major < 12) //使用工具还原 删除的数据不需要加载
                        {
                            LoadDeleted(Device.BackupInfo.FullName, RemainWeight);
                        }
                    }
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
        /// Reads every thread, message and attachment in one WhatsappMsgDB session under the
        /// device's Sms resource lock. It also fills StatItem with the message count and the total
        /// attachment size. Returns false only when the database is missing.
        /// </summary>
        private bool LoadExists(AMDevice baseDevice, double weight)
        {
            bool success = false;

            baseDevice.BeginLockRes(AMDeviceResKey.Sms);
            try
            {
                using (WhatsappMsgDB whatsappdb = new WhatsappMsgDB(owner.Owner.Device.BackupInfo))
                {
                    if (whatsappdb.Exists)
                    {
                        // first is true when the manager has no attachment path list or an empty
                        // one. Paths are gathered only then, so reloading does not append
                        // duplicates to a list that is already filled.
                        bool first = false;
                        IList<string> attachmentFiles = owner.Owner.attachmentFiles;
                        if (attachmentFiles == null)
                        {
                            first = true;
                            attachmentFiles = new List<string>();
                        }
                        else
                        {
                            first = attachmentFiles.Count == 0;
                        }
                        int threadCount = whatsappdb.GetChatCount();
                        int msgCount = whatsappdb.GetMsgCount();
                        long attachmentSize = whatsappdb.GetTotalAttachmentSize();
                        var statItem = owner.StatItem;
                        statItem.Count = msgCount;
                        statItem.Size = attachmentSize;
                        statItem.IsDirtied = false;

                        OnStepChanged(0.05 * weight);

                        var threads = whatsappdb.GetThreads();

                        OnStepChanged(0.05 * weight);

                        weight -= 0.1;

                        // Progress uses one unit per message and two per thread: weight 0.3 with 5
                        // threads and 50 messages gives (0.3 - 0.1) / (50 + 10), about 0.0033 per
                        // unit.
                        double threadWeight = weight / (msgCount + (threadCount * 2));
                        int attachmentCount = 0;

                        foreach (var record in threads)
                        {
                            WhatsappThread thread = new WhatsappThread(owner.Owner, record);
                            var items = whatsappdb.GetItems(thread);

                            OnStepChanged(threadWeight);

                            int count = 0;
                            foreach (var record1 in items)
                            {
                                WhatsappMsgItem msgItem = new WhatsappMsgItem(thread, record1);

                                var attachments = whatsappdb.GetAttachments(msgItem);
                                foreach (BaseWhatsappMsgAttachmentRecord attachmentRecord in attachments)
                                {
                                    WhatsappAttachment attachment = new WhatsappAttachment(msgItem, attachmentRecord);
                                    msgItem.Attachments.ListAdd(attachment);
                                    attachment.AcceptChanges();
                                    if (first)
                                    {
                                        attachmentFiles.Add(attachment.Path);
                                    }
                                }
                                thread.Items.ListAdd(msgItem);
                                msgItem.AcceptChanges();
                                // Every attachment record is kept here, and each message's
                                // attachment list is marked Synced because it was filled in this
                                // loop.
                                msgItem.Attachments.SyncState = SyncState.Synced;
                                OnStepChanged(threadWeight);
                            }
                            owner.ListAdd(thread);
                            thread.AcceptChanges();
                            thread.Items.SyncState = SyncState.Synced;
                            attachmentCount += count;

                            OnStepChanged(threadWeight);

                        }
                        // A newly created list is handed to the manager only after all threads are
                        // read; an existing empty list was already filled in place.
                        if (first)
                        {
                            owner.Owner.attachmentFiles = attachmentFiles;
                        }
                        success = true;

                    }
                }

            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.Sms);
            }

            return success;
        }

        /// <summary>
        /// Runs the recovery scan over the backup folder as a subtask with the given progress
        /// weight; OnWork ignores the result.
        /// </summary>
        private bool LoadDeleted(string rootPath, double weight)
        {
            WhatsappDBRecoveryTask dbRecoveryTask = new WhatsappDBRecoveryTask(owner, rootPath);
            return ExecuteTask(dbRecoveryTask, weight);
        }
    }
}

/*
 * Rebuilds the Line thread list from the device's Line database, optionally adding deleted chats
 * recovered on devices whose major OS version is below 12. OnWork holds the LineManager's
 * Threads.SyncRoot for the whole rebuild. It clears the list, runs LoadLineDBTask, and then
 * LoadLine reads every chat with its messages and attachments under the LineDB resource lock.
 * Progress weight is split so each sub-step takes part of what remains. The list ends Loaded or
 * Failed, and base.OnWork runs only on success.
 */
namespace ZALRELIN.Device.IOS.Line {
    using System.Collections.Generic;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Device.Base;

    internal class LoadLineThreadListTask : AsyncTask {
        LineThreadList owner;
        MobileResLoadWay loadWay;

        public LoadLineThreadListTask(LineThreadList owner, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userstate) : base(completed, userstate) {
            this.owner = owner;
            this.loadWay = loadWay;
        }

        protected override bool OnWork(object userstate) {
            owner.SyncState = SyncState.Loading;
            bool isSuccess = false;

            // device lock
            IOSDevice device = (IOSDevice)owner.Owner.Device;
            AMDevice baseDevice = device.BaseDevice;

            lock (device.LineManager.Threads.SyncRoot) {
                // A task that waited on the lock while another load finished sees Loaded here. It
                // returns at once, skipping the clear, the reload and base.OnWork.
                if (owner.SyncState == SyncState.Loaded) {
                    return true;
                }

                owner.ListClear();

                // load msg
                LoadLineDBTask task = new LoadLineDBTask(owner.Owner, null, null);
                // The database task gets all but 0.2 of the remaining weight. LoadLine then gets
                // all but 0.1 of what is left, and the deleted scan takes whatever remains after
                // that.
                if (ExecuteTask(task, null, TaskStep.None, RemainWeight - 0.2)) {
                    isSuccess = LoadLine(baseDevice, RemainWeight - 0.1);
                    if (MobileResLoadWayHelper.IsInclude(loadWay, MobileResLoadWay.Deleted)
                        && device.DeviceInfo.OSVersionCode.Major < 12) {
                        // Its result does not touch isSuccess, so a failed recovery scan still
                        // leaves the list Loaded.
                        LoadDeleted(task.RootPath, RemainWeight);
                    }
                }

                if (isSuccess) {
                    owner.SyncState = SyncState.Loaded;
                }
                else {
                    owner.SyncState = SyncState.Failed;
                }
            }

            if (isSuccess) {
                return base.OnWork(this.workUserState);
            }

            return false;
        }

        private bool LoadLine(AMDevice baseDevice, double stepWeight) {
            bool isSuccess = false;

            baseDevice.BeginLockRes(AMDeviceResKey.LineDB);
            try {
                // The database is opened from the device's BackupInfo, not from the path
                // LoadLineDBTask exposes.
                using (LineDB lineDB = new LineDB(this.owner.Owner.Device.BackupInfo, false)) {
                    if (lineDB.Exists) {
                        int chatCount = lineDB.GetChatCount();
                        int msgCount = lineDB.GetMsgCount();

                        StatItem stateItem = owner.StatItem;
                        stateItem.Count = msgCount;
                        stateItem.IsDirtied = false;

                        // Two reports of 5% each cover the counts and the thread query. The
                        // subtraction below then takes a fixed 0.1 off stepWeight, not 10%.
                        this.OnStepChanged(0.05 * stepWeight);

                        IEnumerable<BaseLineChatRecord> itemRs = lineDB.GetThreads();
                        this.OnStepChanged(0.05 * stepWeight);
                        stepWeight -= 0.1;

                        // Each chat reports twice (after its messages are queried and after it is
                        // added) and each message once, giving msgCount + chatCount*2 steps. For
                        // example, 0.9 passed in becomes 0.8; with 10 messages in 3 chats, that is
                        // 0.8/16 = 0.05 per step.
                        double eachStepWeight = stepWeight / (msgCount + chatCount * 2);
                        int attCount = 0;
                        foreach (BaseLineChatRecord itemR in itemRs) {
                            LineThread thread = new LineThread(owner.Owner, itemR);

                            IEnumerable<BaseLineMessageRecord> itemRs2 = lineDB.GetItems(thread);
                            this.OnStepChanged(eachStepWeight);
                            int chatMsgCount = 0;

                            foreach (BaseLineMessageRecord itemR2 in itemRs2) {
                                LineMsgItem msgItem = new LineMsgItem(thread, itemR2);
                                // Attachments are queried per message and committed before the
                                // message is added to its thread.
                                foreach (BaseLineAttachmentRecord attRd in lineDB.GetAttachments(msgItem)) {
                                    LineAttachment attItem = new LineAttachment(msgItem, attRd);
                                    msgItem.Attachments.ListAdd(attItem);
                                    attItem.AcceptChanges();
                                }
                                thread.Items.ListAdd(msgItem);
                                msgItem.AcceptChanges();
                                this.OnStepChanged(eachStepWeight);
                            }
                            // A thread joins the list only after all its messages are in place,
                            // and its items are then marked Loaded.
                            owner.ListAdd(thread);
                            thread.AcceptChanges();
                            thread.Items.SyncState = SyncState.Loaded;

                            attCount += chatMsgCount;

                            this.OnStepChanged(eachStepWeight);
                        }

                        // operation finished
                        isSuccess = true;
                    }
                }
            }
            finally {
                baseDevice.EndLockRes(AMDeviceResKey.LineDB);
            }

            return isSuccess;
        }

        private bool LoadDeleted(string rootPath, double weight) {
            return ExecuteTask(new LineDBRecoveryTask(owner, rootPath), weight);
        }
    }
}

/*
 * Loads Viber chats, their messages and attachments into a ViberThreadList. OnWork clears the list
 * under its SyncRoot, fetches the database through LoadViberDBTask, then builds ViberThread and
 * ViberMsgItem objects from the records and updates the list's message-count StatItem. When the
 * load way includes Recovery and the iOS major version is below 12, ViberDBMsgRecoveryTask adds
 * entries found in the WAL file. The list's SyncState ends as Loaded or Failed, based on the
 * normal read alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Recovery;

namespace ZALRELIN.Device.IOS.Viber
{
    class LoadViberThreadListTask : AsyncTask
    {
        private ViberThreadList owner;
        private MobileResLoadWay loadWay;
        private Dictionary<int, SmsContactName> memberlist;

        public LoadViberThreadListTask(ViberThreadList owner, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userstate)
            : base(completed, userstate)
        {
            this.owner = owner;
            this.loadWay = loadWay;

            memberlist = new Dictionary<int, SmsContactName>();
        }

        protected override bool OnWork(object userstate)
        {
            owner.SyncState = SyncState.Loading;
            bool success = false;

            IOSDevice device = owner.Owner.Device;
            AMDevice baseDevice = device.BaseDevice;

            lock (this.owner.SyncRoot)
            {
                owner.ListClear();

                LoadViberDBTask getDbTask = new LoadViberDBTask(owner.Owner, null, null);

                if (ExecuteTask(getDbTask, null, TaskStep.Undefined, RemainWeight - 0.2))
                {
                    success = LoadViber(baseDevice, RemainWeight - 0.1);


                    // Recovery is skipped on iOS 12 and later, and its result never changes
                    // success.
                    if (MobileResLoadWayHelper.IsInclude(loadWay, MobileResLoadWay.Recovery) && device.DeviceInfo.OSVersionCode.Major < 12)
                    {
                        LoadDeleted(getDbTask.RootPath, RemainWeight);
                    }
                }

                if (success)
                {
                    owner.SyncState = SyncState.Loaded;
                }
                else
                {
                    owner.SyncState = SyncState.Failed;
                }
            }

            return success && base.OnWork(workUserState);
        }

        private string GetPhotoThumbPath(string photoPath)
        {
            string result = string.Empty;
            var fs = owner.Owner.Device.FileManager.FileService;
            int formatKey = owner.Owner.Device.PhotoManager.Device.BackupInfo.ThumbnailFormatKey;
            if (formatKey != 0)
            {
                result = UnixPath.Combine("PhotoData/Thumbnails/V2", photoPath, string.Format("{0}.JPG", formatKey));
            }
            return result;
        }

        /// <summary>
        /// Reads through a ViberDB opened over the backup while the device's Viber resource is
        /// locked, and finally releases the lock. Progress is two 0.05 steps of stepWeight, then
        /// the remainder less 0.1 split into one unit per message plus two per chat. A chat's two
        /// units come after its items are fetched and after it is added. With stepWeight 0.9, 30
        /// messages and 5 chats: 0.045 twice, then 0.8 / (30 + 10) = 0.02 per unit.
        /// </summary>
        private bool LoadViber(AMDevice baseDevice, double stepWeight)
        {
            bool success = false;

            baseDevice.BeginLockRes(AMDeviceResKey.Viber);

            try
            {
                using (var db = new ViberDB(owner.Owner.Device.BackupInfo, false))
                {

                    if (db.Exists)
                    {
                        // Both counts are read first so the per-unit progress weight is known
                        // before iterating.
                        int chatCount = db.GetChatCount();
                        int msgCount = db.GetMsgCount();

                        StatItem statItem = owner.StatItem;

                        // The message count goes onto the StatItem and is flagged clean, as
                        // LoadViberStatTask also does.
                        statItem.Count = msgCount;
                        statItem.IsDirtied = false;

                        OnStepChanged(0.05 * stepWeight);

                        IEnumerable<BaseViberChatRecord> chats = db.GetThreads();
                        OnStepChanged(0.05 * stepWeight); //0.1

                        stepWeight -= 0.1;
                        double unitStepWeight = stepWeight / (msgCount + chatCount * 2);
                        int totalMsgCount = 0;

                        foreach (var chatRecord in chats)
                        {
                            ViberThread thread = new ViberThread(owner.Owner, chatRecord);

                            var items = db.GetItems(thread);
                            OnStepChanged(unitStepWeight); //1
                            int itemCount = 0;
                            foreach (var itemRecord in items)
                            {
                                ViberMsgItem vmi = new ViberMsgItem(thread, itemRecord);
                                // Only the first attachment record of each message is kept,
                                // because the loop breaks after adding it.
                                foreach (var attachRecord in db.GetAttachments(vmi))
                                {
                                    ViberAttachment va = new ViberAttachment(vmi, attachRecord);
                                    // A camera-roll attachment missing on disk is first pulled
                                    // from the device. Dropping the leading "Media" turns the
                                    // stored path into the path passed to GetFile, which writes
                                    // the file to LocalPath.
                                    if (!string.IsNullOrEmpty(va.LocalPath) && !File.Exists(va.LocalPath) && !string.IsNullOrEmpty(va.Path) && va.Path.StartsWith("Media/DCIM"))
                                    {
                                        // /Media/DCIM/50APPLE/IMG_0185.JPG
                                        string mediaRoot = "Media";
                                        ExecuteTask(owner.Owner.Device.BaseDevice.FileService.GetFile(va.Path.Substring(mediaRoot.Length), va.LocalPath, null, null));
                                    }
                                    vmi.Attachments.ListAdd(va);
                                    va.AcceptChanges();
                                    break;
                                }

                                thread.Items.ListAdd(vmi);

                                vmi.AcceptChanges();

                                OnStepChanged(unitStepWeight);
                                ++itemCount;
                            }

                            // A thread joins the owner list only after all its messages and
                            // attachments are attached.
                            owner.ListAdd(thread);
                            thread.AcceptChanges();
                            thread.Items.SyncState = SyncState.Loaded;
                            totalMsgCount += itemCount;

                            OnStepChanged(unitStepWeight); //2
                        }
                        success = true;
                    }
                }
            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.Viber);
            }

            return success;
        }


        private bool LoadDeleted(string rootPath, double weight)
        {
            return ExecuteTask(new ViberDBMsgRecoveryTask(owner, rootPath), weight);
        }
    }
}

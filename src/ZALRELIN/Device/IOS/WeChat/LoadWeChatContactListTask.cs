/*
 * Loads a device's WeChat contacts into a contact list on a background task. The constructor marks
 * the list Busy. The work then takes the manager's Contacts lock and returns at once if the list
 * is already Synced. Otherwise it clears the list, runs LoadWeChatDBTask to get the contact
 * database path, reads each contact row, and ends with the list Synced or SyncFailed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.WeChat
{
    internal sealed class LoadWeChatContactListTask : AsyncTask
    {
        WeChatContactItemList owner;
        private MobileResLoadWay loadWay;

        public LoadWeChatContactListTask(WeChatContactItemList owner, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadWay = loadWay;
            owner.SyncState = SyncState.Busy;
        }
        protected override bool OnWork(object workUserState)
        {
            bool success = false;
            IOSDevice Device = owner.Owner.Device;
            AMDevice baseDevice = Device.BaseDevice;

            // A second load queued behind this lock finds the list already Synced and returns true
            // without reloading.
            lock (((ICollection)Device.WeChatManager.Contacts).SyncRoot)
            {
                if (owner.SyncState == SyncState.Synced)
                    return true;

                owner.ListClear();
                LoadWeChatDBTask task = new LoadWeChatDBTask(owner.Owner, owner.Owner.AccountDir, null, null);
                // The database task reports RemainWeight minus 0.2 of progress; for example, 1.0
                // gives it 0.8, and the contact read takes whatever RemainWeight is left
                // afterwards.
                if (ExecuteTask(task, null, TaskStep.Progress, RemainWeight - 0.2))
                {
                    success = LoadWeChatContact(baseDevice, task.WeChatContactPath, RemainWeight);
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
            // The base OnWork runs only when the load succeeded; a failed load returns false
            // without calling it.
            return success && base.OnWork(workUserState);
        }

        private bool LoadWeChatContact(AMDevice baseDevice, string wechatcontactDBPath, double weight)
        {
            bool success = false;

            baseDevice.BeginLockRes(AMDeviceResKey.WeChat);
            try
            {
                using (WeChatContactDB contactDB = new WeChatContactDB(wechatcontactDBPath))
                {
                    if (contactDB.Exists)
                    {
                        int c = contactDB.GetContactCount();

                        // Two 5% steps cover the count and row queries, then weight minus 0.1 is
                        // split evenly per contact: weight 0.5 with 40 contacts gives (0.5 - 0.1)
                        // / 40 = 0.01 per contact.
                        OnStepChanged(0.05 * weight);

                        var m = contactDB.GetItems();

                        OnStepChanged(0.05 * weight);

                        weight -= 0.1;

                        double step = 0;

                        // With no contacts the step stays 0, which avoids a division by zero; an
                        // existing but empty database still counts as success.
                        if (c > 0)
                        {
                            step = weight / c;
                        }

                        foreach (var item in m)
                        {
                            WeChatContactItem contactItem = new WeChatContactItem(owner.Owner, item);

                            OnStepChanged(step);

                            owner.ListAdd(contactItem);
                            contactItem.AcceptChanges();

                        }
                        success = true;
                    }
                }

            }
            finally
            {
                // Released in finally, so an exception while reading still releases the WeChat
                // resource lock before it propagates.
                baseDevice.EndLockRes(AMDeviceResKey.WeChat);
            }

            return success;
        }
    }
}

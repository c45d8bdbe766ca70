/*
 * Loads the attachments of one WhatsApp message into that message's attachment list. The task
 * marks the list Busy, clears it, and runs LoadWhatsappDBTask as the first of two steps. It then
 * opens WhatsappMsgDB on the device backup and adds one attachment per record, leaving the list
 * Synced on success and SyncFailed otherwise. Unlike the thread loads, it takes no collection lock
 * or device resource lock.
 */
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Whatsapp
{
    internal sealed class LoadWhatsappAttachmentListTask : AsyncTask
    {
        WhatsappAttachmentList owner;
        private MobileResLoadWay loadWay;

        public LoadWhatsappAttachmentListTask(WhatsappAttachmentList owner, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadWay = loadWay;
        }

        protected override bool OnWork(object workUserState)
        {
            owner.SyncState = SyncState.Busy;
            bool success = false;
            // There are two steps: one counted before the database task and one before the
            // attachment read.
            StepCount = 2;
            owner.ListClear();
            WhatsappMsgItem msgItem = owner.SmsItem;
            IOSDevice Device = msgItem.Thread.Owner.Device;
            AMDevice baseDevice = Device.BaseDevice;

            IncStep();

            LoadWhatsappDBTask task = new LoadWhatsappDBTask(msgItem.Thread.Owner, true, null, null);

            if (ExecuteTask(task))
            {
                IncStep();
                using (WhatsappMsgDB whatsappdb = new WhatsappMsgDB(Device.BackupInfo))
                {
                    if (whatsappdb.Exists)
                    {
                        // Every record is kept, including records without a path, unlike the
                        // WeChat thread load, which drops those.
                        var records = whatsappdb.GetAttachments(msgItem);
                        foreach (BaseWhatsappMsgAttachmentRecord record in records)
                        {
                            WhatsappAttachment attachment = new WhatsappAttachment(msgItem, record);
                            owner.ListAdd(attachment);
                            attachment.AcceptChanges();
                        }

                        owner.SyncState = SyncState.Synced;
                        success = true;

                    }
                    else
                    {
                        // A missing database marks the list SyncFailed. When the database task
                        // fails instead, the list is marked SyncFailed too.
                        owner.SyncState = SyncState.SyncFailed;
                    }
                }
            }
            else
            {
                owner.SyncState = SyncState.SyncFailed;
            }

            // A failed database task or a missing database returns false without calling the base
            // OnWork.
            return success && base.OnWork(workUserState);
        }
    }
}

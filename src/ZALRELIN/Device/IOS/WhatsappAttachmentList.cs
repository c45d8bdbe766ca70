/*
 * Holds the attachments of one WhatsApp message and ties them to that message for loading and
 * saving. Add builds a WhatsappAttachment owned by the message. Loading is delegated to
 * LoadWhatsappAttachmentListTask. Saving collects tasks for changed attachments into one
 * MultiAsyncTask and queues it on the manager's transaction. SyncSupports adds Read only when the
 * device supports air traffic. The explicit interface members forward to the base list.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Whatsapp;

namespace ZALRELIN.Device.IOS {
    class WhatsappAttachmentList : BaseAttachmentList<WhatsappAttachment, IWhatsappAttachment>, IWhatsappAttachmentList {
        WhatsappMsgItem smsItem;

        public WhatsappAttachmentList(WhatsappMsgItem smsItem) {
            this.smsItem = smsItem;
        }

        IAttachment IAttachmentList.Add(String title, String fileName, String mimeType, MediaType mediaType) {
            return Add(title, fileName, mimeType, mediaType);
        }

        public WhatsappAttachment Add(String title, String fileName, String mimeType, MediaType mediaType) {
            // The new attachment's owner is the message, not this list.
            WhatsappAttachment attachment = new WhatsappAttachment(smsItem, title, fileName, mimeType, mediaType);
            Add(attachment);
            return attachment;
        }

        public override AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler callback, object userState) {
            return new LoadWhatsappAttachmentListTask(this, loadWay, callback, userState);
        }

        public override AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCallback, object userState) {
            MultiAsyncTask latestTask = new MultiAsyncTask(allCompleted, userState);
            // Only changed attachments contribute a save task.
            foreach (WhatsappAttachment att in this.GetChanges()) {
                latestTask.Add(att.GetSaveTask(itemCallback, userState));
            }

            // Calling GetSaveTask already queues the batch on the manager's transaction, as well
            // as returning it.
            smsItem.Thread.Owner.AddTaskDelayCommit(latestTask);
            return latestTask;
        }

        public WhatsappMsgItem SmsItem {
            get { return smsItem; }
        }

        public override MobileSyncMethods SupportSyncMethods {
            get { return MobileSyncMethods.OldSchool_Touch57_FullLoad | MobileSyncMethods.Fast_Touch58_FullLoad | MobileSyncMethods.Fast_Touch75; }
        }

        public override MobileSyncSupports SyncSupports {
            get {
                // With no message, only Real is reported. Otherwise Read is added when the device
                // reports air-traffic support.
                if ((smsItem != null) && (smsItem.Thread.Owner.Device.BaseDevice.Info.SupportAirTraffic)) {
                    return MobileSyncSupports.Real | MobileSyncSupports.Read;
                }

                return MobileSyncSupports.Real;
            }
        }

        /// <summary>
        /// These explicit members expose the typed list through the plain IAttachment interfaces by
        /// forwarding to the base list.
        /// </summary>
        IAttachment IAttachmentList.Find(object id) {
            return base.Find(id);
        }

        bool IMobileList<IAttachment>.Remove(IAttachment item) {
            return base.Remove(item);
        }

        IAttachment IMobileList<IAttachment>.this[int index] {
            get { return base[index]; }
        }
    }
}

/*
 * Holds the attachments of one SmsItem and runs their load and save tasks. Add builds an
 * Attachment bound to the same message and stores it. Load starts a LoadSMSAttachmentListTask
 * right away. Save places a MultiAsyncTask in the SMS manager's delayed-commit queue; that task
 * holds one child save per attachment returned by GetChanges. SmsItem.GetSaveTask calls
 * GetSaveTask directly so attachment saves run inside the message's own batch. SyncSupports allows
 * adding always and adds Delete only when the device reports AirTraffic support.
 */
#region Using directives
using System;
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.SMS;
using ZALRELIN.Common;
#endregion

namespace ZALRELIN.Device.IOS
{
    class AttachmentList : BaseAttachmentList<Attachment, IAttachment>, IAttachmentList
    {
        SmsItem smsItem;

        public AttachmentList(SmsItem smsItem)
        {
            this.smsItem = smsItem;
        }



        #region IBaseAttachmentList2 members

        /// <summary>
        /// Typed wrapper so callers that use only the interface still get an attachment tied to
        /// this list's message.
        /// </summary>
        IAttachment IAttachmentList.Add(String title, String fileName, String mimeType, MediaType mediaType)
        {
            return Add(title, fileName, mimeType, mediaType);
        }

        public Attachment Add(String title, String fileName, String mimeType, MediaType mediaType)
        {
            Attachment attachment = new Attachment(smsItem, title, fileName, mimeType, mediaType);
            Add(attachment);

            return attachment;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Unlike Save, loading is started immediately instead of waiting for the manager's
            // delayed commit.
            LoadSMSAttachmentListTask task = new LoadSMSAttachmentListTask(this, SyncLoadKind.All, callback, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            // No per-attachment callback is passed; only the overall callback fires.
            return Save(callback, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);

            smsItem.Thread.Owner.AddTaskDelayCommit(task);
            return task;
        }

        /// <summary>
        /// allCompleted is given to the batch task, while itemCallback and userState go to each
        /// changed attachment's own save task. Attachments with no pending change contribute no
        /// child.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask multiTask = new MultiAsyncTask(allCompleted, userState);
            foreach (Attachment attachment in GetChanges())
            {
                multiTask.Add(attachment.GetSaveTask(itemCallback, userState));
            }
            return multiTask;
        }
        #endregion

        #region Properties
        public SmsItem SmsItem
        {
            get
            {
                return smsItem;
            }
        }

        public override MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return
                    MobileSyncMethods.Replace |
                    MobileSyncMethods.Fast |
                    MobileSyncMethods.Merge;
            }
        }

        public override MobileSyncSupports SyncSupports
        {
            get
            {
                // With no owning message, or no AirTraffic support, deletions are not offered to
                // sync.
                if (smsItem != null &&
                    smsItem.Thread.Owner.Device.BaseDevice.Info.SupportAirTraffic)
                {
                    return MobileSyncSupports.AddOnly | MobileSyncSupports.Delete;
                }
                return MobileSyncSupports.AddOnly;
            }
        }
        #endregion

        #region IMobileList2 override members

        /// <summary>
        /// The explicit interface members below forward to the base list so it is reachable through
        /// IAttachmentList and IMobileList.
        /// </summary>
        IAttachment IAttachmentList.Find(object id)
        {
            return base.Find(id);
        }

        bool IMobileList<IAttachment>.Remove(IAttachment item)
        {
            return base.Remove(item);
        }

        IAttachment IMobileList<IAttachment>.this[int index]
        {
            get { return this[index]; }
        }
        #endregion
    }
}

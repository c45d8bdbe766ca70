/*
 * Represents one attachment of a Kik message and routes its saves through the manager's
 * delayed-commit queue. The owning message is the only link back to that queue: the Save method
 * follows owner, then the owner's Thread, then that thread's Owner to reach the manager. The
 * record holds the attachment's id and file data.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Kik;

    internal class KikAttachment : BaseKikAttachment<BaseKikMsgAttachmentRecord>, IKikAttachment
    {
        private KikMsgItem owner;

        /// <summary>
        /// Leaves the record as the base class creates it by default.
        /// </summary>
        public KikAttachment(KikMsgItem smsItem)
        {
            this.owner = smsItem;
        }

        public KikAttachment(KikMsgItem smsItem, BaseKikMsgAttachmentRecord newRecord)
            : base(newRecord)
        {
            this.owner = smsItem;
        }

        /// <summary>
        /// Fills the record from the given metadata through Record.From before the attachment is
        /// added to any list.
        /// </summary>
        public KikAttachment(KikMsgItem owner, string title, string fileName, string mimeType, MediaType mediaType)
        {
            this.owner = owner;
            this.Record.From(title, fileName, mimeType, mediaType);
        }

        #region IMobileItemSync Members

        /// <summary>
        /// Builds the save task and places it on the manager's delayed-commit queue before
        /// returning it. The caller gets back the same task object that was queued. This requires
        /// an owner whose Thread is set.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetSaveTask(completed, userState);
            this.owner.Thread.Owner.AddTaskDelayCommit(task);

            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, Object userState)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Gets the message item owning this attachment item.
        /// </summary>
        public KikMsgItem KikItem
        {
            get { return this.owner; }
        }

        public int Id
        {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        /// <summary>
        /// Explicit key for IObjectIdKeyDataItem; it returns the same record id as Id, boxed as an
        /// object.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.id; }
        }
    }
}

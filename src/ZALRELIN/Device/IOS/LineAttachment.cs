/*
 * An attachment of one Line message, built from a stored record or from a title, file name, MIME
 * type and media type, and bound to the LineMsgItem that owns it. Saving reaches the LineManager
 * through message, thread and manager and hands its task to the manager's transaction.
 */
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Line;

namespace ZALRELIN.Device.IOS
{
    internal class LineAttachment : BaseLocalAttachment<BaseLineAttachmentRecord>, ILineAttachment
    {
        private LineMsgItem owner;

        public LineAttachment(LineMsgItem owner)
        {
            this.owner = owner;

        }

        public LineAttachment(LineMsgItem owner, BaseLineAttachmentRecord newRecord)
            :base(newRecord)
        {
            this.owner = owner;
        }

        public LineAttachment(LineMsgItem owner, string title, string fileName, string mimeType, MediaType mediaType)
        {
            this.owner = owner;
            // Fills the base class's own record from the given values, since no record is passed
            // to the base constructor on this path.
            this.Record.From(title, fileName, mimeType, mediaType);
        }

        #region ILineAttachment Members
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetSaveTask(completed, userState);
            // The task is handed to the owning LineManager's transaction through message, thread
            // and manager. It is not run here.
            this.owner.Thread.Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }
        #endregion

        public LineMsgItem LineItem
        {
            get
            {
                return this.owner;
            }
        }

        public string AttachmentId
        {
            get
            {
                return this.Record.attachmentId;
            }
        }

    }
}

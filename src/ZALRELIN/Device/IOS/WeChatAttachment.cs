/*
 * Wraps one WeChat message attachment record and ties it to the message item it belongs to, so
 * that a save can reach that item's thread owner. A save is built as a task and queued for delayed
 * commit on the owner's transaction, not run at once. The attachment list reuses GetSaveTask to
 * batch many attachments into one task. The id is kept in the record and exposed both as an int
 * and, through the object-keyed interface, as an object.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    internal class WeChatAttachment : BaseLocalAttachment<Base.BaseWeChatAttachmentRecord>,
                                    IWeChatAttachment
    {
        private WeChatMsgItem msgItem;
        #region Constructors
        public WeChatAttachment(WeChatMsgItem msgItem)
        {
            this.msgItem = msgItem;
        }
        public WeChatAttachment(WeChatMsgItem msgItem,
                            string title,
                            string fileName,
                            string mimeType,
                            MediaType mediaType)
                            : this(msgItem)
        {
            // The chained constructor sets msgItem first, then fills the Record supplied by the
            // base class's default construction.
            Record.From(title, fileName, mimeType, mediaType);
        }

        public WeChatAttachment(WeChatMsgItem msgItem, Base.BaseWeChatAttachmentRecord newRecord)
            :base(newRecord)
        {
            this.msgItem = msgItem;
        }
        #endregion

        public override void Assign(object src)
        {
            base.Assign(src);

            // Base fields are copied first; PreviewPath is copied only when the source also
            // implements IWeChatAttachment, otherwise it keeps its current value.
            IWeChatAttachment dest = src as IWeChatAttachment;
            if (dest != null)
            {
                PreviewPath = dest.PreviewPath;
            }
        }

        #region Methods
        #region 保存相关
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);
            // msgItem, its Thread and that thread's Owner must all be set, or this line throws
            // NullReferenceException. The task is not started here; it runs when the owner's
            // transaction commits.
            msgItem.Thread.Owner.AddTaskDelayCommit(task);
            return task;
        }
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            // Returned unqueued so that callers such as the attachment list can gather several of
            // these into one MultiAsyncTask.
            return new WeChat.SaveWeChatAttachmentTask(this, completed, userState);
        }
        #endregion

        #endregion
        #region Properties
        public WeChatMsgItem MsgItem
        {
            get { return msgItem; }
        }
        #endregion
        #region IObjectIdKeyDataItem
        public int Id
        {
            get
            {
                return Record.id;
            }
            set
            {
                Record.id = value;
            }
        }


        /// <summary>
        /// The explicit interface form returns the int id boxed as an object for key-based lookups.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get
            {
                return Record.id;
            }
        }
        #endregion

        #region IWeChatAttachment Members

        string IWeChatAttachment.PreviewPath
        {
            get
            {
                return PreviewPath;
            }
            set
            {
                PreviewPath = value;
            }
        }

        #endregion
    }
}

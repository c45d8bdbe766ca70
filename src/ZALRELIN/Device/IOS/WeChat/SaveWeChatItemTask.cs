/*
 * Holds a WeChat message item (SaveWeChatItemTask) or an attachment (SaveWeChatAttachmentTask) as
 * a sync item task so it can take part in the WeChat save batch. The Prepare of each makes no
 * database call and returns whatever IsSuccess already holds.
 */
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.WeChat
{
    class SaveWeChatItemTask : SyncWeChatAsyncTask
    {
        public SaveWeChatItemTask(WeChatMsgItem item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {
        }

        /// <summary>
        /// The typed view casts the item that was passed to the constructor.
        /// </summary>
        public new WeChatMsgItem DataItem
        {
            get { return (WeChatMsgItem)base.DataItem; }
        }

        public override bool Prepare(IWeChatMsgDB wechatappdb)
        {
            // The database argument is not touched, so the result depends only on IsSuccess set
            // elsewhere.
            return this.IsSuccess;
        }
    }
}

namespace ZALRELIN.Device.IOS.WeChat
{
    class SaveWeChatAttachmentTask : SyncWeChatAsyncTask
    {
        public SaveWeChatAttachmentTask(WeChatAttachment item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {
        }

        public new WeChatAttachment DataItem
        {
            get { return (WeChatAttachment)base.DataItem; }
        }

        public override bool Prepare(IWeChatMsgDB wechatappdb)
        {
            // As with message items, nothing is written and the current IsSuccess value is
            // returned.
            return this.IsSuccess;
        }
    }
}

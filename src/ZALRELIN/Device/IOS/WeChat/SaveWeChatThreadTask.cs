/*
 * Wraps one WeChatThread so that a WeChat save batch can write it through UpdateThread.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.WeChat
{
    class SaveWeChatThreadTask : SyncWeChatAsyncTask
    {
        public SaveWeChatThreadTask(WeChatThread thread, SyncItemCompletedHandler itemCompleted, object userState)
            : base(thread, itemCompleted, userState)
        {
        }
        public new WeChatThread DataItem
        {
            get { return (WeChatThread)base.DataItem; }
        }

        public override bool Prepare(IWeChatMsgDB whatsappdb)
        {
            // Success requires at least one row reported written. A result of 0 fails the task.
            this.IsSuccess = whatsappdb.UpdateThread(this.DataItem) > 0;
            return this.IsSuccess;
        }
    }
}

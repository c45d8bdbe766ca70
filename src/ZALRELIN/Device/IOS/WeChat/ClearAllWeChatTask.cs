/*
 * Sync item task that carries no data item and, when prepared against a WeChat message database,
 * clears it.
 */
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;
namespace ZALRELIN.Device.IOS.WeChat
{
    class ClearAllWeChatTask : SyncWeChatAsyncTask
    {
        public ClearAllWeChatTask(WeChatManager owner, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, itemCompleted, userState)
        {
        }
        public override bool Prepare(IWeChatMsgDB whatsappdb)
        {
            // Any non-negative count from ClearAll is success, including 0 for an already empty
            // database.
            this.IsSuccess = whatsappdb.ClearAll() >= 0;
            return this.IsSuccess;
        }
    }
}

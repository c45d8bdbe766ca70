/*
 * Base for WeChat sync item tasks. Unlike the voicemail and wallpaper bases, it implements
 * ITransactionAsyncTask and WithCount itself, so every WeChat task gets them.
 */
using System;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.WeChat
{
    abstract class SyncWeChatAsyncTask : SyncItemAsyncTask, ITransactionAsyncTask
    {
        public SyncWeChatAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, dataItem)
        {
        }
        public abstract bool Prepare(IWeChatMsgDB smsdb);
        public bool WithCount
        {
            // True only for items being added, not for other sync actions.
            get { return this.Action == SyncItemAction.Add; }
        }
    }
}

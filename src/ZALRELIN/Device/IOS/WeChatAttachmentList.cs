/*
 * Holds the attachments of one WeChat message item and turns list operations into tasks. Loading
 * is handed to LoadWeChatAttachmentListTask. Saving collects one save task per changed attachment
 * into a single MultiAsyncTask, which is queued for delayed commit on the manager reached through
 * the message item's thread. Which sync features are reported depends on whether the device has
 * air-traffic support. The explicit interface members forward to base members so the list can be
 * used through the generic attachment and mobile-list interfaces.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    internal class WeChatAttachmentList : Base.BaseAttachmentList<WeChatAttachment, IWeChatAttachment>,
                                             IWeChatAttachmentList
    {
        #region 成员变量
        /// <summary>
        /// 此Sms所在的SmsItem
        /// </summary>
        private WeChatMsgItem smsItem;
        #endregion

        #region 构造函数
        public WeChatAttachmentList(WeChatMsgItem smsItem)
        {
            this.smsItem = smsItem;
        }
        #endregion
        #region 公共方法
        public IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType)
        {
            // The new attachment shares this list's message item, so its own Save reaches the same
            // owner as the list.
            WeChatAttachment att = new WeChatAttachment(smsItem, title, fileName, mimeType, mediaType);

            Add(att);

            return att;
        }
        #endregion
        #region DataItemList override methods
        public override AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler callback, object userState)
        {
            return new WeChat.LoadWeChatAttachmentListTask(this, loadWay, callback, userState);
        }
        public override AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCallback, object userState)
        {
            // allCompleted fires once for the whole batch, while itemCallback is handed to each
            // attachment's task.
            MultiAsyncTask multi = new MultiAsyncTask(allCompleted, userState);

            // Only attachments returned by GetChanges get a task; if nothing changed, the empty
            // multi task is still queued and returned.
            foreach (WeChatAttachment att in GetChanges())
            {
                multi.Add(att.GetSaveTask(itemCallback, userState));
            }

            // The task is queued, not started; the work runs when the owner commits.
            smsItem.Thread.Owner.AddTaskDelayCommit(multi);

            return multi;
        }
        #endregion

        #region 属性

        /// <summary>
        /// 附件所在的SmsItem
        /// </summary>
        public WeChatMsgItem SmsItem
        {
            get { return smsItem; }
        }

        public override MobileSyncMethods SupportSyncMethods
        {
            get
            {
                // Reports iteration, update and adding of new attachments as supported.
                return MobileSyncMethods.Iterate |
                        MobileSyncMethods.Update |
                        MobileSyncMethods.NewAdd;
            }
        }
        public override MobileSyncSupports SyncSupports
        {
            get
            {
                // Example: for a message item on a device that reports SupportAirTraffic, the
                // result is Async | Update; with a null smsItem or no such support, it is Async
                // only.
                if (smsItem != null && smsItem.Thread.Owner.Device.BaseDevice.Info.SupportAirTraffic)
                {
                    return MobileSyncSupports.Async |
                           MobileSyncSupports.Update;
                }
                else
                {
                    return MobileSyncSupports.Async;
                }
            }
        }
        #endregion

        #region IAttachmentList Members

        /// <summary>
        /// Forwards to the Find inherited from the base list and returns the result as IAttachment.
        /// </summary>
        IAttachment IAttachmentList.Find(object id)
        {
            return Find(id);
        }

        #endregion

        #region IMobileList<IAttachment> Members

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

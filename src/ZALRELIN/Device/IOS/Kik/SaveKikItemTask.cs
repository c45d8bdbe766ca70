/*
 * Writes one changed KikMsgItem back to the Kik database. Prepare succeeds only when
 * IKikDB.UpdateItem returns a positive count.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Kik
{
    internal class SaveKikItemTask : SyncKikAsyncTask
    {
        private KikMsgItem owner;

        public SaveKikItemTask(KikMsgItem owner, SyncItemCompletedHandler completed, object userstate)
            : base(owner, completed, userstate)
        {
            this.owner = owner;
        }

        public override bool Prepare(IKikDB db)
        {
            IsSuccess = (db.UpdateItem(this.DataItem) > 0);
            return IsSuccess;
        }

        /// <summary>
        /// Hides the base DataItem with a typed view. The cast holds because the constructor passes
        /// this same KikMsgItem to the base.
        /// </summary>
        public KikMsgItem DataItem { get { return (KikMsgItem)base.DataItem; } }
    }
}

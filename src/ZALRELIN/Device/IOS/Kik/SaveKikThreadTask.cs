/*
 * Writes one changed KikThread back to the Kik database. Prepare succeeds only when
 * IKikDB.UpdateThread returns a positive count.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Kik
{
    internal class SaveKikThreadTask : SyncKikAsyncTask
    {
        private KikThread owner;

        public SaveKikThreadTask(KikThread owner, SyncItemCompletedHandler completed, object userstate)
            : base(owner, completed, userstate)
        {
            this.owner = owner;
        }

        public override bool Prepare(IKikDB db)
        {
            IsSuccess = (db.UpdateThread(this.DataItem) > 0);
            return IsSuccess;
        }

        /// <summary>
        /// Hides the base DataItem with a typed view. The cast holds because the constructor passes
        /// this same KikThread to the base.
        /// </summary>
        public KikThread DataItem { get { return (KikThread)base.DataItem; } }
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// A task that saves one data item (add, modify, delete, ...). On completion it raises, besides
    /// the task's completion, the item completion with the item and the action done to it.
    /// </summary>
    public class SyncItemAsyncTask : AsyncTask
    {
        private readonly SyncItemCompletedHandler itemCompleted;
        private readonly SyncItemAction action;
        private readonly IDataItem dataItem;

        public SyncItemAsyncTask(AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed, object userState, SyncItemCompletedHandler itemCompleted, IDataItem dataItem)
            : this(work, workUserState, completed, userState, itemCompleted, SyncItemAction.Exec, dataItem)
        {
        }

        public SyncItemAsyncTask(AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed, object userState, SyncItemCompletedHandler itemCompleted, SyncItemAction action, IDataItem dataItem)
            : base(work, workUserState, completed, userState)
        {
            this.itemCompleted = itemCompleted;
            this.action = action;
            this.dataItem = dataItem;
        }

        /// <summary>
        /// What the task does to the item.
        /// </summary>
        public SyncItemAction Action
        {
            get { return action; }
        }

        /// <summary>
        /// The item the task saves.
        /// </summary>
        public IDataItem DataItem
        {
            get { return dataItem; }
        }

        /// <summary>
        /// Raises the task completion, then the item completion.
        /// </summary>
        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            base.OnCompleted(e);
            SyncItemCompletedHandler handler = itemCompleted;
            if (handler != null)
            {
                handler(this, new SyncItemCompletedEventArgs(e.UserState, dataItem, e.Result, e.ErrorCode, e.ErrorText, action));
            }
        }
    }
}

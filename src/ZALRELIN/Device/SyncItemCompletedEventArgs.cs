namespace ZALRELIN.Device
{
    /// <summary>
    /// The outcome of saving one data item: the item, what was done to it, and the result.
    /// </summary>
    public class SyncItemCompletedEventArgs : SyncCompletedEventArgs
    {
        private readonly object item;
        private readonly SyncItemAction action;

        public SyncItemCompletedEventArgs(object userState, object item, SyncResult result, int errorCode, string errorText, SyncItemAction action)
            : base(userState, result, errorCode, errorText)
        {
            this.item = item;
            this.action = action;
        }

        /// <summary>
        /// The data item that was saved.
        /// </summary>
        public object Item
        {
            get { return item; }
        }

        /// <summary>
        /// What was done to the item (added, modified, deleted, ...).
        /// </summary>
        public SyncItemAction Action
        {
            get { return action; }
        }
    }
}

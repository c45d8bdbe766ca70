using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// An item of a DataItemList whose change was accepted (committed): the item and the state it
    /// had before.
    /// </summary>
    public class DataItemCommitEventArgs : EventArgs
    {
        private readonly DataItem dataItem;
        private readonly DataItemState state;

        public DataItemCommitEventArgs(DataItem dataItem, DataItemState state)
        {
            this.dataItem = dataItem;
            this.state = state;
        }

        public DataItem DataItem
        {
            get { return dataItem; }
        }

        /// <summary>
        /// The state the item had when its change was accepted (Added, Modified or Deleted).
        /// </summary>
        public DataItemState State
        {
            get { return state; }
        }
    }
}

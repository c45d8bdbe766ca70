using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Tells what happened to which item of a data item list.
    /// </summary>
    public class DataItemChangeEventArgs : EventArgs
    {
        private readonly DataItemAction action;
        private readonly DataItem dataItem;

        public DataItemChangeEventArgs(DataItemAction action, DataItem dataItem)
        {
            this.action = action;
            this.dataItem = dataItem;
        }

        public DataItemAction Action
        {
            get { return action; }
        }

        /// <summary>
        /// The item that changed; null when the change concerns the whole list (Reset).
        /// </summary>
        public DataItem DataItem
        {
            get { return dataItem; }
        }
    }
}

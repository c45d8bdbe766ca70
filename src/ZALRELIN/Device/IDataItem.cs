namespace ZALRELIN.Device
{
    /// <summary>
    /// An item of a device list that is saved by a sync task: its change state against the state
    /// last accepted and the record that holds its data.
    /// </summary>
    public interface IDataItem
    {
        DataItemState ItemState { get; }

        /// <summary>
        /// The item's record; null for an item without a record.
        /// </summary>
        object Record { get; }

        /// <summary>
        /// Makes the current data and state the baseline (after a successful save).
        /// </summary>
        void AcceptChanges();
    }
}

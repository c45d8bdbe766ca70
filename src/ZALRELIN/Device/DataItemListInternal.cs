namespace ZALRELIN.Device
{
    /// <summary>
    /// The side of a data item list that its items and its managers use without knowing the
    /// item type: the sync version and the change notifications.
    /// </summary>
    internal interface DataItemListInternal
    {
        /// <summary>
        /// Raised after an item of the list was added, deleted or changed, or the list cleared.
        /// </summary>
        event DataItemChangeEventHandler ItemChanged;

        /// <summary>
        /// Counts up each time the list content is reloaded or saved, so views can tell that
        /// their copy is stale.
        /// </summary>
        int SyncVersion { get; }

        void IncVersion();

        /// <summary>
        /// Called by an item of the list after its state changed.
        /// </summary>
        void NotifyItemChanged(DataItem item, DataItemAction action);

        /// <summary>
        /// Drops an item from the list without any notification (an accepted delete, a rejected
        /// add, or a new item deleted again).
        /// </summary>
        void DropItem(DataItem item);
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// What happened to a data item, as reported by DataItem.OnItemChanged and the list's
    /// ItemChanged event. Names that mean the same change share one value.
    /// </summary>
    public enum DataItemAction
    {
        /// <summary>
        /// The item was added to a list.
        /// </summary>
        Add = 1,
        ItemAdded = Add,
        Inserted = Add,
        NewAdded = Add,

        /// <summary>
        /// The item was deleted.
        /// </summary>
        Delete = 2,
        Remove = Delete,
        Deleted = Delete,

        /// <summary>
        /// The item was changed.
        /// </summary>
        Modify = 3,
        Update = Modify,
        ItemChanged = Modify,
        VirtualModified = Modify,
        ModifyDeletedListSync = Modify,

        /// <summary>
        /// A child of an item that had already been changed was changed.
        /// </summary>
        ModifyChild = 4,
        ChildItemChanged = ModifyChild,

        /// <summary>
        /// The whole list was cleared.
        /// </summary>
        Reset = 5,
        Cleared = Reset,
    }
}

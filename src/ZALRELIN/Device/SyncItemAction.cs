namespace ZALRELIN.Device
{
    /// <summary>
    /// What a save task does with one item on the device. Names that mean the same action share
    /// one value, so a task built with one name compares equal to the name its handler tests.
    /// </summary>
    public enum SyncItemAction
    {
        /// <summary>
        /// Runs a statement or command that is not tied to one kind of change.
        /// </summary>
        Exec = 0,

        Add = 1,
        Added = Add,
        AddedNew = Add,
        New = Add,

        Delete = 2,
        Deleted = Delete,
        Remove = Delete,

        Modify = 3,
        Modified = Modify,
        Update = Modify,
        Alter = Modify,

        /// <summary>
        /// Adds the item, or updates it when it already exists.
        /// </summary>
        AddOrModify = 4,

        /// <summary>
        /// Updates the item and the counters that go with it.
        /// </summary>
        UpdateWithCount = 5,

        /// <summary>
        /// Removes every item.
        /// </summary>
        Clear = 6,

        /// <summary>
        /// Writes the whole item set back.
        /// </summary>
        Save = 7,
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// The change state of a data item against the state last accepted (see DataItem.AcceptChanges).
    /// The code names the same state in several ways; those names share one value so that any of
    /// them compares equal to the state the item holds.
    /// </summary>
    public enum DataItemState
    {
        /// <summary>
        /// Not known; no item is ever in this state.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Not in a list: newly built, dropped by AcceptChanges after a delete, or a new item that
        /// was deleted again.
        /// </summary>
        Detached = 1,
        DeleteNew = Detached,

        /// <summary>
        /// As last accepted.
        /// </summary>
        Unchanged = 2,
        UnChanged = Unchanged,
        NoChange = Unchanged,
        NotChanged = Unchanged,
        Unmodified = Unchanged,
        None = Unchanged,
        ReadOnly = Unchanged,

        /// <summary>
        /// Added to the list since the last accept.
        /// </summary>
        Added = 4,
        New = Added,
        Add = Added,
        Create = Added,
        Created = Added,
        Insert = Added,
        NewlyCreated = Added,

        /// <summary>
        /// Deleted since the last accept; it stays in the list until AcceptChanges.
        /// </summary>
        Deleted = 8,
        Delete = Deleted,
        Remove = Deleted,
        Removed = Deleted,
        Purged = Deleted,
        Invalid = Deleted,
        ReadyToDelete = Deleted,

        /// <summary>
        /// Changed since the last accept.
        /// </summary>
        Modified = 16,
        Modify = Modified,
        Update = Modified,
        DirtyBreak = Modified,

        /// <summary>
        /// States of a record that is queued to be created, re-keyed or removed by a sync protocol;
        /// a DataItem never takes them.
        /// </summary>
        NeedCreate = 32,
        KeyWordChanged = 64,
        NeedRemove = 128,
    }
}

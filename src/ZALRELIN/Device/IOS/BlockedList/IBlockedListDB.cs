namespace ZALRELIN.Device.IOS.BlockedList
{
    /// <summary>
    /// The local copy of the blocked list that the save tasks write their changes into.
    /// </summary>
    internal interface IBlockedListDB
    {
        /// <summary>
        /// Writes the change of the item (added, modified or deleted); gives the entries changed.
        /// </summary>
        int UpdateItem(BlockedCallItem item, string regionName);

        /// <summary>Removes every blocked number; gives how many were removed.</summary>
        long ClearAll();
    }
}

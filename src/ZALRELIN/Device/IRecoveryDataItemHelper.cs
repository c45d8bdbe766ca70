namespace ZALRELIN.Device
{
    /// <summary>
    /// Questions on items that may have been read back from deleted database rows.
    /// </summary>
    public static class IRecoveryDataItemHelper
    {
        /// <summary>
        /// True when the item's record came from deleted rows.
        /// </summary>
        public static bool IsRecovered(DataItem item)
        {
            DataRecord record = item == null ? null : item.Record as DataRecord;
            return record != null && record.IsRecovered;
        }
    }
}

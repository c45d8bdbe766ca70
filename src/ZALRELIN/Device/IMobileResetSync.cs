namespace ZALRELIN.Device
{
    /// <summary>
    /// A device whose loaded data can be marked as out of date.
    /// </summary>
    public interface IMobileResetSync
    {
        /// <summary>
        /// Marks every loaded kind of data as changed, so it is read again when next used.
        /// </summary>
        void Reset();
    }
}

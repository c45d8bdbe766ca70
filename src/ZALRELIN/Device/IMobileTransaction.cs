namespace ZALRELIN.Device
{
    /// <summary>
    /// A manager whose changes are collected and written to the device together.
    /// </summary>
    public interface IMobileTransaction
    {
        bool InTransaction { get; }

        /// <summary>
        /// The number of changes written to the device at a time.
        /// </summary>
        int BatchCount { get; }

        /// <summary>
        /// Starts collecting changes; false when a transaction is already open.
        /// </summary>
        bool BeginTransaction();

        /// <summary>
        /// Drops the collected changes.
        /// </summary>
        void Rollback();

        /// <summary>
        /// Writes the collected changes to the device, batchCount at a time.
        /// </summary>
        IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState);
    }
}

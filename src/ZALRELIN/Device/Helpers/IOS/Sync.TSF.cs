namespace ZALRELIN.Device.Helpers.IOS
{
    abstract class TSF : ZTB
    {
        /// <summary>
        /// Update device values from a record.
        /// </summary>
        /// <param name="record">
        /// The record to update.
        /// </param>
        public abstract bool HC(RVB record);

        /// <summary>
        /// Synchronization operation for a single record.
        /// </summary>
        /// <param name="parent">
        /// The parent item.
        /// </param>
        /// <param name="completed">
        /// Operation completed event callback.
        /// </param>
        /// <param name="userState">
        /// User-defined identifier.
        /// </param>
        public TSF(FWH parent, ZALRELIN.Device.SyncItemCompletedHandler completed, object userState)
            : base((USK)null, (object)null, (ZALRELIN.Device.SyncCompletedHandler)null, userState, completed, parent)
        {
        }
    }
}

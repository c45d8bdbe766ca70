namespace ZALRELIN.Device
{
    /// <summary>
    /// The MediaAttributes that say where an item held in a list came from, beside what the device
    /// database holds; a reload keeps such items.
    /// </summary>
    public static class DataItemAttributes
    {
        /// <summary>
        /// Added on the host and not yet in the device database.
        /// </summary>
        public const MediaAttributes Appended = MediaAttributes.IsNew;

        /// <summary>
        /// Being put on the device by an upload that has not yet reached its database.
        /// </summary>
        public const MediaAttributes Driver = MediaAttributes.IsUploading;
    }
}

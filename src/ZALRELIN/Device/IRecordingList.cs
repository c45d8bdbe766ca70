namespace ZALRELIN.Device
{
    /// <summary>
    /// The voice memos of the device.
    /// </summary>
    public interface IRecordingList
    {
        /// <summary>
        /// The recording with this id, or null.
        /// </summary>
        IRecordingMedia Find(object id);
    }
}

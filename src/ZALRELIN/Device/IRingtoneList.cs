namespace ZALRELIN.Device
{
    /// <summary>
    /// The ringtones of a device.
    /// </summary>
    public interface IRingtoneList
    {
        /// <summary>
        /// The ringtone with the given id, or null.
        /// </summary>
        IRingtone Find(object id);
    }
}

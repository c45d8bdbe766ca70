using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The ringtones of a device.
    /// </summary>
    public interface IRingtoneList : IMobileList<IRingtone>, ICollection
    {
        /// <summary>
        /// The ringtone with the given id, or null.
        /// </summary>
        IRingtone Find(object id);
    }
}

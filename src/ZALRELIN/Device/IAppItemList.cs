using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The apps installed on the device.
    /// </summary>
    public interface IAppItemList : IMobileList<IDeviceAppItem>, ICollection, IMobileReadSync
    {
        /// <summary>
        /// Where the list stands against the device (loaded, loading, failed...).
        /// </summary>
        SyncState SyncState { get; }

        /// <summary>
        /// The app with this bundle identifier, or null.
        /// </summary>
        IDeviceAppItem Find(string packageName);
    }
}

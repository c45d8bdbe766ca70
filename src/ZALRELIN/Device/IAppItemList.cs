using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The apps installed on the device.
    /// </summary>
    public interface IAppItemList : IMobileList<IDeviceAppItem>, ICollection
    {
        /// <summary>
        /// The app with this bundle identifier, or null.
        /// </summary>
        IDeviceAppItem Find(string packageName);
    }
}

using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The third-party apps of the device, loaded from its installed apps.
    /// </summary>
    public interface IAppListItemList : IMobileList<IAppListItem>, ICollection, IMobileListSync, IMobileSync
    {
        /// <summary>
        /// The entry with this bundle identifier, or null.
        /// </summary>
        IAppListItem Find(string id);
    }
}

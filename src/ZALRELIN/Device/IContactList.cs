using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The contacts of the device.
    /// </summary>
    public interface IContactList : IList<IContact>
    {
        /// <summary>
        /// The contact with this id, or null.
        /// </summary>
        IContact Find(int id);
    }
}

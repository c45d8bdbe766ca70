using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The contact groups of the device.
    /// </summary>
    public interface IContactGroupList : IList<IContactGroup>
    {
        /// <summary>
        /// The first group with this name (case-insensitive), or null.
        /// </summary>
        IContactGroup Find(string name);

        /// <summary>
        /// The group with this id, or null.
        /// </summary>
        IContactGroup Find(int id);
    }
}

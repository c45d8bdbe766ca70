using System.Collections.Generic;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The property labels known for the device's contacts.
    /// </summary>
    public interface IContactPropertyLabelList : IList<IContactPropertyLabel>
    {
        /// <summary>
        /// Adds a label and returns it.
        /// </summary>
        IContactPropertyLabel Add(int id, string name, string labelName, PropertyLabelType labelType, PropertyLabelKind kind);
    }
}

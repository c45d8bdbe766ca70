using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The accounts (contact stores) of the device.
    /// </summary>
    public interface IContactAccountList : IList<IContactAccount>
    {
    }
}

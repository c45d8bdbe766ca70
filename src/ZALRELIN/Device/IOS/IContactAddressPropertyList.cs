using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    public interface IContactAddressPropertyList : IContactPropertyCollection, IList<IAddressProperty>
    {
        new IAddressProperty Find(int id);
        void RejectChanges();
    }
}

using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    public interface IContactIMPropertyList : IContactPropertyCollection, IList<IContactIMProperty>
    {
        new IContactIMProperty Find(int id);
        void RejectChanges();
    }
}

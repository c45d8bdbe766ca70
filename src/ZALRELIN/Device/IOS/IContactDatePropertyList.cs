using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    public interface IContactDatePropertyList : IContactPropertyCollection, IList<IContactDateProperty>
    {
        new IContactDateProperty Find(int id);
        void RejectChanges();
    }
}

using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    public interface IContactGroupPropertyList : IContactPropertyCollection, IList<IContactGroupProperty>
    {
        new IContactGroupProperty Find(int id);
        void RejectChanges();
    }
}

using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    public interface IContactStringPropertyList : IContactPropertyCollection, IList<IContactStringProperty>
    {
        new IContactStringProperty Find(int id);
        void RejectChanges();
    }
}

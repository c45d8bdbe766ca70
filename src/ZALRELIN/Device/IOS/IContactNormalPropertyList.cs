using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    public interface IContactNormalPropertyList : IContactPropertyCollection, IList<IContactNormalProperty>
    {
        new IContactNormalProperty Find(int id);
        void RejectChanges();
    }
}

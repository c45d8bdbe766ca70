using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    public interface IContactOrganizationPropertyList : IContactPropertyCollection, IList<IOrganizationProperty>
    {
        new IOrganizationProperty Find(int id);
        void RejectChanges();
    }
}

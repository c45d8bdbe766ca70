using System;

namespace ZALRELIN.Device.IOS
{
    public interface IContactGroupProperty : IDataItem, IIntIdKeyDataItem, ICloneable
    {
        int GroupId { get; set; }
        string Name { get; }
    }
}

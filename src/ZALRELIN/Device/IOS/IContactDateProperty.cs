using System;

namespace ZALRELIN.Device.IOS
{
    public interface IContactDateProperty : INamedProperty, IIntIdKeyDataItem, IDataItem, ICloneable
    {
        DateTime Value { get; set; }
    }
}

using System;

namespace ZALRELIN.Device.IOS
{
    public interface IContactNormalProperty : INamedProperty, IDataItem, IIntIdKeyDataItem, ICloneable
    {
        string Value { get; set; }
    }
}

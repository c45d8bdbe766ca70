using System;

namespace ZALRELIN.Device.IOS
{
    public interface IContactStringProperty : IDataItem, IIntIdKeyDataItem, ICloneable
    {
        string Value { get; set; }
    }
}

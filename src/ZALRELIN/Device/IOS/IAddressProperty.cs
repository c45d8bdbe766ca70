using System;

namespace ZALRELIN.Device.IOS
{
    public interface IAddressProperty : INamedProperty, IIntIdKeyDataItem, IDataItem, ICloneable
    {
        string Address { get; set; }
        string Country { get; set; }
        string Province { get; set; }
        string City { get; set; }
        string SubLocality { get; set; }
        string Street { get; set; }
        string PostalCode { get; set; }
        string POBox { get; set; }
        string ExtendedData { get; set; }
        string CountryCode { get; set; }
    }
}

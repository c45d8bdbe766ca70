using System;

namespace ZALRELIN.Device.IOS
{
    public interface IOrganizationProperty : INamedProperty, IIntIdKeyDataItem, IDataItem, ICloneable
    {
        string Department { get; set; }
        string Company { get; set; }
        string Job { get; set; }
        string Title { get; set; }
        string Symbol { get; set; }
        string CompanyPronunciation { get; set; }
        string OfficeLocation { get; set; }
    }
}

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Redeclares Value, so code holding an IContactIMProperty reads this member and not the one
    /// inherited from IContactNormalProperty.
    /// </summary>
    public interface IContactIMProperty : IContactNormalProperty, INamedProperty, IDataItem, IIntIdKeyDataItem
    {
        string ServiceProvider { get; set; }
        new string Value { get; set; }
    }
}

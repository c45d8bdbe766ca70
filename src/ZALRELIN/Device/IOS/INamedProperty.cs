namespace ZALRELIN.Device.IOS
{
    public interface INamedProperty : IIntIdKeyDataItem
    {
        string Name { get; set; }
    }
}

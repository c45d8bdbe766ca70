namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Items keyed by an integer Id, which is what the Find and UpdateId lookups match on.
    /// </summary>
    public interface IIntIdKeyDataItem : IDataItem, IContactProperty
    {
        new int Id { get; set; }
    }
}

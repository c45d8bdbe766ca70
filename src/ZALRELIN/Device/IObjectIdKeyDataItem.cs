namespace ZALRELIN.Device
{
    /// <summary>
    /// An item keyed by an id of any type (a number or a UID string).
    /// </summary>
    public interface IObjectIdKeyDataItem
    {
        object Id { get; }
    }
}

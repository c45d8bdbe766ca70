namespace ZALRELIN.Device
{
    /// <summary>
    /// An item keyed by a string unique id.
    /// </summary>
    public interface IStringUIDKeyDataItem
    {
        string UID { get; }
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// A contact group.
    /// </summary>
    public interface IContactGroup : IDataItem
    {
        string Name { get; set; }
    }
}

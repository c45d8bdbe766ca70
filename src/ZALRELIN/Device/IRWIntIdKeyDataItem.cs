namespace ZALRELIN.Device
{
    /// <summary>
    /// An item keyed by an integer id that the database gives it when the item is inserted.
    /// </summary>
    public interface IRWIntIdKeyDataItem
    {
        int Id { set; }

        DataItemState ItemState { get; }
    }
}

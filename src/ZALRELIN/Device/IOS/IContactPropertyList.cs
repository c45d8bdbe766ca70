namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A contact's list of entries of one kind, which can make new entries and find them by id.
    /// </summary>
    public interface IContactPropertyList<TI> : IContactPropertyCollection, IDataItemList
    {
        /// <summary>
        /// Adds a new empty entry and returns it.
        /// </summary>
        TI Add();

        /// <summary>
        /// The entry with this id, or null.
        /// </summary>
        new TI Find(int id);
    }
}

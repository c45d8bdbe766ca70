namespace ZALRELIN.Device
{
    /// <summary>
    /// A device list reached through the item interface: items by position, and delete.
    /// </summary>
    public interface IMobileList<T>
    {
        T this[int index] { get; }

        /// <summary>
        /// Deletes the item; false when it is not in the list.
        /// </summary>
        bool Remove(T item);
    }
}

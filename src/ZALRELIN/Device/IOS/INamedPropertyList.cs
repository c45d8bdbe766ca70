namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A contact's list of labelled entries.
    /// </summary>
    public interface INamedPropertyList<TI>
    {
        /// <summary>
        /// Adds a new entry with this label name and returns it.
        /// </summary>
        TI Add(string name);

        /// <summary>
        /// Adds a new entry whose label name is the label id as text.
        /// </summary>
        TI Add(int labelId);
    }
}

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A group a contact belongs to.
    /// </summary>
    internal class DBContactGroupPropertyItem
    {
        /// <summary>
        /// The group's ROWID.
        /// </summary>
        public int Id { get; set; }
    }
}

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One multi-value entry (ABMultiValue row) of a contact: a phone number, e-mail, date, address...
    /// </summary>
    internal abstract class DBContactPropertyItem
    {
        /// <summary>
        /// The UID of the multi-value row.
        /// </summary>
        public int UID { get; set; }

        /// <summary>
        /// The sync key of the entry, "property/contact id/identifier".
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The entry's label, e.g. "_$!&lt;Mobile&gt;!$_" or a custom label.
        /// </summary>
        public string Name { get; set; }
    }
}

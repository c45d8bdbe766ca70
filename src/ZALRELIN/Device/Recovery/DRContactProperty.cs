namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A multi-value of a recovered person other than an address (<see cref="DRContact.vContactFields"/>).
    /// </summary>
    public sealed class DRContactProperty
    {
        public DRContactPropertyType fieldType { get; internal set; }

        /// <summary>The label as the address book keeps it (e.g. "_$!&lt;Mobile&gt;!$_"); null when none.</summary>
        public string Name { get; internal set; }

        /// <summary>
        /// The value: the number, address or name; the user name of an instant message account or
        /// social profile; a date as invariant text (e.g. "2011-09-02T00:00:00").
        /// </summary>
        public string value { get; internal set; }
    }
}

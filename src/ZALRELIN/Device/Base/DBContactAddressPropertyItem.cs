namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A postal address entry, made of the sub-values (ABMultiValueEntry rows) of one multi-value.
    /// </summary>
    internal class DBContactAddressPropertyItem : DBContactPropertyItem
    {
        /// <summary>
        /// The non-empty parts (street, city, state, ZIP, country) joined on lines.
        /// </summary>
        public string Address { get; set; }

        public string Street { get; set; }
        public string SubLocality { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string POBox { get; set; }
        public string ExtendedData { get; set; }
    }
}

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// An instant message or social profile entry: the user name, with the service it is on.
    /// </summary>
    internal class DBContactIMPropertyItem : DBContactPropertyItem
    {
        /// <summary>
        /// The user name.
        /// </summary>
        public string Value { get; set; }

        public string Service { get; set; }
    }
}

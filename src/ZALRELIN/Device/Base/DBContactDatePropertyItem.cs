namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A date entry of a contact; Value is in seconds since 2001-01-01 UTC, 0 when it is unreadable.
    /// </summary>
    internal class DBContactDatePropertyItem : DBContactPropertyItem
    {
        public double Value { get; set; }
    }
}

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A multi-value entry with a text value (phone number, e-mail, URL, related name, ringtone).
    /// </summary>
    internal class DBContactNormalPropertyItem : DBContactPropertyItem
    {
        public string Value { get; set; }
    }
}

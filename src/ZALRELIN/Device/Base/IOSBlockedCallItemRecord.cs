namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A blocked number of com.apple.cmfsyncagent.plist: the number as entered and its
    /// unformatted (canonical) form.
    /// </summary>
    public class IOSBlockedCallItemRecord : DataRecord
    {
        public int id;
        public string number;
        public string unCanonNumber;
        /// <summary>Two-letter region of the number.</summary>
        public string countryCode;
    }
}

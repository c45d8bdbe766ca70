using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Row of a call log: the number called or calling, when, for how long, which way, and which
    /// app (phone or Viber) made the call.
    /// </summary>
    public class BaseCalllogRecord : DataRecord
    {
        public int id;
        public string number;
        public DateTime time;
        public TimeSpan duration;
        public CallType calltype;
        public ExtCallType extcalltype;
        /// <summary>Two-letter region of the number, when the log stores one.</summary>
        public string countryCode;
    }
}

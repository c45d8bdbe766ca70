using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// What the similar-photo search looks at: the photos taken between StartDateTime and
    /// EndDateTime (DateTime.MinValue as the end means up to now).
    /// </summary>
    public class PhotoParam
    {
        public PhotoParam(DateTime startDateTime, DateTime endDateTime)
        {
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
        }

        public DateTime StartDateTime { get; private set; }

        public DateTime EndDateTime { get; private set; }
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Base of the errors a mobile device raises (service start, file and I/O failures).
    /// </summary>
    public class MobileException : Exception
    {
        public MobileException()
        {
        }

        public MobileException(string message)
            : base(message)
        {
        }

        public MobileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

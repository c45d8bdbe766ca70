using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// An I/O failure on the device; <see cref="ErrorCode"/> is the native result when one caused it
    /// (0 otherwise).
    /// </summary>
    public class MobileIOException : MobileException
    {
        private readonly int errorCode;

        public MobileIOException(string message)
            : base(message)
        {
        }

        public MobileIOException(string message, int errorCode)
            : base(message)
        {
            this.errorCode = errorCode;
        }

        public MobileIOException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public int ErrorCode
        {
            get { return errorCode; }
        }
    }
}

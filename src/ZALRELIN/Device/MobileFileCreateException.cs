namespace ZALRELIN.Device
{
    /// <summary>
    /// A file could not be created on the device; the native result is kept.
    /// </summary>
    public class MobileFileCreateException : MobileIOException
    {
        public MobileFileCreateException(string message, int errorCode)
            : base(message, errorCode)
        {
        }
    }
}

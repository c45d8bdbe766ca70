namespace ZALRELIN.Device
{
    /// <summary>
    /// A file on the device does not exist. <see cref="MobileIOException.ErrorCode"/> is AFC's
    /// "not found" result (8).
    /// </summary>
    public class MobileFileNotFoundException : MobileIOException
    {
        /// <summary>
        /// AFC's result for a path that does not exist (AppleMobileDevice.AFCErrorCode.FileNotFound).
        /// </summary>
        private const int FileNotFoundCode = 8;

        public MobileFileNotFoundException(string path)
            : base(string.Format("File '{0}' Not Found.", path), FileNotFoundCode)
        {
        }
    }
}

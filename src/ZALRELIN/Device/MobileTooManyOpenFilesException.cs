namespace ZALRELIN.Device
{
    /// <summary>
    /// The device refused to open another file: too many are open on the connection.
    /// </summary>
    public class MobileTooManyOpenFilesException : MobileIOException
    {
        public MobileTooManyOpenFilesException()
            : base("Too many open files on the device.")
        {
        }
    }
}

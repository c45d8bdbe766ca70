namespace ZALRELIN.Device
{
    /// <summary>
    /// A directory on the device does not exist (or the file connection to it failed).
    /// </summary>
    public class MobileDirectoryNotFoundException : MobileIOException
    {
        public MobileDirectoryNotFoundException(string message)
            : base(message)
        {
        }
    }
}

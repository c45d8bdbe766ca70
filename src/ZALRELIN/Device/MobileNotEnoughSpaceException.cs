namespace ZALRELIN.Device
{
    /// <summary>
    /// The device storage is full.
    /// </summary>
    public class MobileNotEnoughSpaceException : MobileIOException
    {
        public MobileNotEnoughSpaceException()
            : base("Not enough space on the device.")
        {
        }
    }
}

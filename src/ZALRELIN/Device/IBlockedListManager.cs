namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the blocked numbers of the device.
    /// </summary>
    public interface IBlockedListManager
    {
        IBlockedCallList BlockedList { get; }
    }
}

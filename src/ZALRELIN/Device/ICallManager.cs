namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the call log of the device.
    /// </summary>
    public interface ICallManager
    {
        ICallItemList CallLog { get; }
    }
}

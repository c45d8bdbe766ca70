namespace ZALRELIN.Device
{
    /// <summary>
    /// The call log of the device.
    /// </summary>
    public interface ICallItemList
    {
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the messages of the device.
    /// </summary>
    public interface ISmsManager
    {
        ISmsThreadList Threads { get; }

        ISmsItemList AllSms { get; }
    }
}

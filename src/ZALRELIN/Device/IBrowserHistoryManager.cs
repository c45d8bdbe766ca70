namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the browser history of the device.
    /// </summary>
    public interface IBrowserHistoryManager
    {
        IBrowserHistoryList Histories { get; }
    }
}

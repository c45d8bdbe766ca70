namespace ZALRELIN.Device
{
    /// <summary>
    /// The device's browser history.
    /// </summary>
    public interface IBrowserHistoryList
    {
        int Count { get; }
        IBrowserHistory Find(int id);
    }
}

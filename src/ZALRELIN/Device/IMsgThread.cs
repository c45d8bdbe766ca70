namespace ZALRELIN.Device
{
    /// <summary>
    /// A chat or SMS thread.
    /// </summary>
    public interface IMsgThread
    {
        IMsgItemList Items { get; }
    }
}

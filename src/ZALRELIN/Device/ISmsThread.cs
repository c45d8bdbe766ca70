namespace ZALRELIN.Device
{
    /// <summary>
    /// A conversation of text messages.
    /// </summary>
    public interface ISmsThread
    {
        ISmsItemList Items { get; }
    }
}

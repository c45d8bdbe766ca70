namespace ZALRELIN.Device
{
    /// <summary>
    /// An item that has a title.
    /// </summary>
    public interface ITitledObject
    {
    }
}

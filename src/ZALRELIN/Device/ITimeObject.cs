namespace ZALRELIN.Device
{
    /// <summary>
    /// An item that has a creation and modification time.
    /// </summary>
    public interface ITimeObject
    {
    }
}

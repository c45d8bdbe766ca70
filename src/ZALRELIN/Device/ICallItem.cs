namespace ZALRELIN.Device
{
    /// <summary>
    /// An entry of a call log.
    /// </summary>
    public interface ICallItem
    {
        int Id { get; }
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// A blocked number.
    /// </summary>
    public interface IBlockedCallItem
    {
        int Id { get; }
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// An item of a backup (a directory, file or message) that an operation writes back.
    /// </summary>
    public interface ISyncItem
    {
    }
}

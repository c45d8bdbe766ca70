namespace ZALRELIN.Device
{
    /// <summary>
    /// A folder that holds media items.
    /// </summary>
    public interface IMediaFolder
    {
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// A media item of the device library.
    /// </summary>
    public interface IBaseMedia
    {
    }
}

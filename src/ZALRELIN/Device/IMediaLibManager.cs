namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the media library of the device.
    /// </summary>
    public interface IMediaLibManager
    {
        IMediaCategoryList Categories { get; }
    }
}

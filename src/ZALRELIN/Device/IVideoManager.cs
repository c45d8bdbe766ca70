namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the videos of the device.
    /// </summary>
    public interface IVideoManager
    {
    }
}

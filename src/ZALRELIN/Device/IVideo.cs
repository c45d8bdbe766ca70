namespace ZALRELIN.Device
{
    /// <summary>
    /// A video file of the device.
    /// </summary>
    public interface IVideo
    {
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the music of the device.
    /// </summary>
    public interface IMusicManager
    {
    }
}

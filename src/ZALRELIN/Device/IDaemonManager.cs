namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the helper processes of a device.
    /// </summary>
    public interface IDaemonManager
    {
    }
}

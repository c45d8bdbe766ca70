namespace ZALRELIN.Device
{
    /// <summary>
    /// Restores a backup onto the device.
    /// </summary>
    public interface IMobileRestoreManager
    {
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Backs the device up.
    /// </summary>
    public interface IMobileBackupManager
    {
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// The helper program a device may run for the manager; devices without one give null.
    /// </summary>
    public interface IDaemonManager
    {
    }
}

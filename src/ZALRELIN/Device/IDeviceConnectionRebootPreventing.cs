namespace ZALRELIN.Device
{
    /// <summary>
    /// A connection that tells whether it is holding back the reboot of its device; while it is,
    /// a task that reboots the device reports no reboot step of its own.
    /// </summary>
    public interface IDeviceConnectionRebootPreventing
    {
        bool IsPreventingReboot { get; }
    }
}

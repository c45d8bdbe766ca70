namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the alarms of the device.
    /// </summary>
    public interface IAlarmClockManager
    {
        IAlarmClockList Alarms { get; }
    }
}

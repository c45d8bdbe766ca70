namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the reminders of the device.
    /// </summary>
    public interface IReminderManager
    {
        IReminderList Reminders { get; }
    }
}

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A reminder read from an iOS device's Calendar or Reminders database.
    /// </summary>
    public interface IIOSReminder : IReminder
    {
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the calendars and their events on the device.
    /// </summary>
    public interface ICalendarManager
    {
        ICalendarList Calendars { get; }

        ICalendarEventList Events { get; }
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// An alert of a calendar event, given in minutes before the event starts.
    /// </summary>
    public interface ICalendarReminderItem
    {
        int Id { get; }
        long Minutes { get; set; }
    }
}

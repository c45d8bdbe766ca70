namespace ZALRELIN.Device
{
    /// <summary>
    /// How a calendar event repeats. None is 0 so that any value above it means a repeating event.
    /// </summary>
    public enum CalendarEventRepeatType
    {
        None = 0,
        Daily = 1,
        Weekday = 2,
        Weekly = 3,
        Monthly = 4,
        Yearly = 5,
    }
}

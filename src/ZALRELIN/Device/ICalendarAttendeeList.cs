namespace ZALRELIN.Device
{
    /// <summary>
    /// The attendees of one calendar event.
    /// </summary>
    public interface ICalendarAttendeeList
    {
        int Count { get; }
        ICalendarAttendeeItem Add(string name, string email);
        ICalendarAttendeeItem Find(int id);
    }
}

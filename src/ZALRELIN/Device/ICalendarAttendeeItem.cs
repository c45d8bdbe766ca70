namespace ZALRELIN.Device
{
    /// <summary>
    /// A person invited to a calendar event.
    /// </summary>
    public interface ICalendarAttendeeItem
    {
        int Id { get; }
        string Name { get; set; }
        string Email { get; set; }
    }
}

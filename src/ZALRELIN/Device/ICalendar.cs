namespace ZALRELIN.Device
{
    /// <summary>
    /// A calendar (a named set of events) on the device.
    /// </summary>
    public interface ICalendar
    {
        int Id { get; }
        string Title { get; set; }
        string AccountName { get; }
        string AccountType { get; }
    }
}

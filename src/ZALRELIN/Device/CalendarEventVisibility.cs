namespace ZALRELIN.Device
{
    /// <summary>
    /// Who may see an event's details.
    /// </summary>
    public enum CalendarEventVisibility
    {
        Public = 0,
        Private = 1,
        Confidential = 2,
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Status of a calendar event, as the device's Calendar database stores it (0 none, 1 confirmed,
    /// 2 tentative, 3 cancelled).
    /// </summary>
    public enum CalendarEventStatus
    {
        None = 0,
        Confirmed = 1,
        Tentative = 2,
        Cancelled = 3,
    }
}

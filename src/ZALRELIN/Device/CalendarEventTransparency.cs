namespace ZALRELIN.Device
{
    /// <summary>
    /// Whether an event blocks time (Busy) or not (Free).
    /// </summary>
    public enum CalendarEventTransparency
    {
        Busy = 0,
        Free = 1,
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Direction of a call in a call log.
    /// </summary>
    public enum CallType
    {
        Unknown = 0,
        Incoming,
        Outgoing,
        Missed,
    }
}

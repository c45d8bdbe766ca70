namespace ZALRELIN.Device
{
    /// <summary>
    /// Which app a call log entry comes from: the phone itself or Viber.
    /// </summary>
    public enum ExtCallType
    {
        Normal = 0,
        Viber,
    }
}

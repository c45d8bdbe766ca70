namespace ZALRELIN.Device
{
    /// <summary>
    /// Whether the battery is charging; 0 until the device reported it.
    /// </summary>
    public enum BatteryStatus
    {
        Charging = 1,
        Discharging = 2,
        Full = 3,
    }
}

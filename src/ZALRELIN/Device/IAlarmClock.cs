namespace ZALRELIN.Device
{
    /// <summary>
    /// An alarm of the device's Clock app.
    /// </summary>
    public interface IAlarmClock
    {
        int Id { get; }
        string Label { get; set; }
        int Hour { get; set; }
        int Minutes { get; set; }
        AlarmRepeats Repeats { get; set; }
        bool Snooze { get; set; }
        bool Vibrate { get; set; }
        bool Enabled { get; set; }
    }
}

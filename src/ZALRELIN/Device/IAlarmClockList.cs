namespace ZALRELIN.Device
{
    /// <summary>
    /// The device's alarms.
    /// </summary>
    public interface IAlarmClockList
    {
        int Count { get; }
        IAlarmClock Add(string label, int hour, int minutes, AlarmRepeats repeats, bool snooze, bool vibrate);
        IAlarmClock Find(int id);
    }
}

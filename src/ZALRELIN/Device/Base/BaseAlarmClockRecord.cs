using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One alarm of the device's clock. alarmId is the device's own identifier of the alarm.
    /// </summary>
    public class BaseAlarmClockRecord : DataRecord
    {
        public int id;
        public string alarmId;
        public string label;
        public int hour;
        public int minute;
        public AlarmRepeats repeats;
        public bool snooze;
        public bool vibrate;
        public bool enabled;
    }
}

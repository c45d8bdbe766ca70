using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// An alarm held in a BaseAlarmClockRecord. A new alarm is enabled.
    /// </summary>
    public abstract class BaseAlarmClockItem<T> : DataItem<T>, IAlarmClock
        where T : BaseAlarmClockRecord, new()
    {
        protected BaseAlarmClockItem(string label, int hour, int minutes, AlarmRepeats repeats, bool snooze, bool vibrate)
            : base(new T())
        {
            Record.label = label;
            Record.hour = hour;
            Record.minute = minutes;
            Record.repeats = repeats;
            Record.snooze = snooze;
            Record.vibrate = vibrate;
            Record.enabled = true;
        }

        protected BaseAlarmClockItem(T record)
            : base(record)
        {
        }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public string Label
        {
            get { return Record.label; }
            set { Record.label = value; }
        }

        public int Hour
        {
            get { return Record.hour; }
            set { Record.hour = value; }
        }

        public int Minutes
        {
            get { return Record.minute; }
            set { Record.minute = value; }
        }

        public AlarmRepeats Repeats
        {
            get { return Record.repeats; }
            set { Record.repeats = value; }
        }

        public bool Snooze
        {
            get { return Record.snooze; }
            set { Record.snooze = value; }
        }

        public bool Vibrate
        {
            get { return Record.vibrate; }
            set { Record.vibrate = value; }
        }

        public bool Enabled
        {
            get { return Record.enabled; }
            set { Record.enabled = value; }
        }
    }
}

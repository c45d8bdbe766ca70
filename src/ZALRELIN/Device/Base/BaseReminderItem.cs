using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// An alert of a calendar event held in a BaseReminderItemRecord.
    /// </summary>
    public abstract class BaseReminderItem<T> : DataItem<T>, ICalendarReminderItem
        where T : BaseReminderItemRecord, new()
    {
        protected BaseReminderItem()
            : base(new T())
        {
        }

        protected BaseReminderItem(T record)
            : base(record)
        {
        }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public long Minutes
        {
            get { return Record.minutes; }
            set { Record.minutes = value; }
        }
    }
}

using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A calendar held in a BaseCalendarRecord.
    /// </summary>
    public abstract class BaseCalendar<T> : DataItem<T>
        where T : BaseCalendarRecord, new()
    {
        protected BaseCalendar()
            : base(new T())
        {
        }

        protected BaseCalendar(T record)
            : base(record)
        {
        }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public string Title
        {
            get { return Record.title; }
            set { Record.title = value; }
        }

        public string AccountName
        {
            get { return Record.accountName; }
            set { Record.accountName = value; }
        }

        public string AccountType
        {
            get { return Record.accountType; }
            set { Record.accountType = value; }
        }
    }
}

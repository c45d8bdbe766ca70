namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One row of the "Calendar" table of Calendar.sqlitedb, with the type of the store it belongs to.
    /// </summary>
    public class BaseCalendarRecord : DataRecord
    {
        public int id;
        public string title;
        public string external_id;
        public string accountName;
        public string accountType;
        public string syncId;
    }
}

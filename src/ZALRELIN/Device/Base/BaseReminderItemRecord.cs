namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// An alarm of a calendar event. minutes is the offset from the event start as the database keeps
    /// it (negative before the start).
    /// </summary>
    public class BaseReminderItemRecord : DataRecord
    {
        public int id;
        public long minutes;
        public string SyncId;
    }
}

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Write access to the device's alarms; both calls return the number of alarms changed.
    /// </summary>
    public interface IAlarmClockDB
    {
        int UpdateItem(BaseAlarmClockItem<BaseAlarmClockRecord> item);
        int ClearAll();
    }
}

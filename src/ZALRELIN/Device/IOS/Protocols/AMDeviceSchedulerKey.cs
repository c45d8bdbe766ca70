namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Names a task queue of one device (AMDevice.AddTask/GetScheduler): tasks added under the
    /// same key share one scheduler. The main version names no queue yet.
    /// </summary>
    public enum AMDeviceSchedulerKey
    {
    }
}

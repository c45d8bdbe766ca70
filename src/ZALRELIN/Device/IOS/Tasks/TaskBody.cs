namespace ZALRELIN.Device.IOS.Tasks
{
    /// <summary>
    /// The work of a <see cref="DeviceTask"/>: runs on the task's thread and returns true when it
    /// succeeded.
    /// </summary>
    internal delegate bool TaskBody(DeviceTask task, object data);
}

namespace ZALRELIN.Device.IOS.Tasks
{
    /// <summary>
    /// A task with nothing left to do: it is finished when created, with the given result, and
    /// its callback has been called.
    /// </summary>
    internal class CompletedTask : DeviceTask
    {
        public CompletedTask(bool success, TaskCallback callback, object data)
            : base(null, null, callback, data)
        {
            Complete(success, null);
        }
    }
}

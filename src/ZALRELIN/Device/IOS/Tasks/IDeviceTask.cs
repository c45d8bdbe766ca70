namespace ZALRELIN.Device.IOS.Tasks
{
    /// <summary>
    /// A piece of device work handed back to the caller, who may wait for it or read its result.
    /// </summary>
    internal interface IDeviceTask
    {
        bool IsCompleted { get; }

        TaskResult Result { get; }

        /// <summary>0 to 100.</summary>
        int Progress { get; }

        /// <summary>
        /// Waits until the task has finished or the time (ms, -1 for none) is up; true when it
        /// finished with <see cref="TaskResult.Done"/>.
        /// </summary>
        bool Wait(int millisecondsTimeout);
    }
}

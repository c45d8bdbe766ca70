namespace ZALRELIN.Device
{
    /// <summary>
    /// The state a caller of <see cref="AsyncTask.Start(ExpectTaskState)"/> waits for before it
    /// goes on.
    /// </summary>
    public enum ExpectTaskState
    {
        /// <summary>
        /// Return as soon as the task is started.
        /// </summary>
        Started = 0,

        /// <summary>
        /// Return once the work has begun (or the task has completed).
        /// </summary>
        Running = 1,
        Working = Running,

        /// <summary>
        /// Return once the task has completed.
        /// </summary>
        Completed = 2,
    }
}

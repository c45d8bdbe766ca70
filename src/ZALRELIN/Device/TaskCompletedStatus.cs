namespace ZALRELIN.Device
{
    /// <summary>
    /// How a task, or one step of it, ended. Names of the same outcome share one value.
    /// </summary>
    public enum TaskCompletedStatus
    {
        /// <summary>
        /// Not completed yet.
        /// </summary>
        None = 0,

        Success = 1,
        Successed = Success,
        Successful = Success,
        SUCCESS = Success,
        Completed = Success,

        Failed = 2,
        FAILED = Failed,
        Failure = Failed,
        Error = Failed,

        Cancel = 3,
    }
}

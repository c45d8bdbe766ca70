namespace ZALRELIN.Device
{
    /// <summary>
    /// The outcome of a task or a sync operation. The code names the same outcome in several ways;
    /// those names share one value so that any of them compares equal to the result set elsewhere.
    /// </summary>
    public enum SyncResult
    {
        /// <summary>
        /// Not finished yet.
        /// </summary>
        Doing = 0,

        Success = 1,
        Succeed = Success,
        Succeeded = Success,
        Successed = Success,
        Successful = Success,
        OK = Success,
        Ok = Success,
        Completed = Success,
        Finished = Success,
        RESULT_Success = Success,

        Failed = 2,
        Fail = Failed,
        Faild = Failed,
        Failure = Failed,
        Error = Failed,
        RESULT_Failed = Failed,

        Cancel = 3,
        Cancell = Cancel,
        Cancelled = Cancel,
        UserAbord = Cancel,
        RESULT_CANCEL = Cancel,
    }
}

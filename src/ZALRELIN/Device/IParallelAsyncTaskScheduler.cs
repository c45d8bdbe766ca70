namespace ZALRELIN.Device
{
    /// <summary>
    /// A scheduler that runs up to <see cref="MaxParallelTaskCount"/> of its tasks at once.
    /// </summary>
    public interface IParallelAsyncTaskScheduler : IAsyncTaskScheduler
    {
        /// <summary>
        /// How many tasks may run at once (at least 1); raising it starts waiting tasks at once.
        /// </summary>
        int MaxParallelTaskCount { get; set; }
    }
}

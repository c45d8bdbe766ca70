namespace ZALRELIN.Device
{
    /// <summary>
    /// Orders the execution of the tasks added to it.
    /// </summary>
    public interface IAsyncTaskScheduler
    {
        /// <summary>
        /// Adds a task; returns false when it could not be added (null or already added).
        /// </summary>
        bool Add(ISchedulableAsyncTask task);
    }
}

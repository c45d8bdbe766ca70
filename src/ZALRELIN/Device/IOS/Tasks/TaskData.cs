namespace ZALRELIN.Device.IOS.Tasks
{
    /// <summary>
    /// Values passed as the user data of device tasks.
    /// </summary>
    internal static class TaskData
    {
        /// <summary>
        /// The data of a task whose caller has nothing to pass on.
        /// </summary>
        public static readonly object Empty = new object();
    }
}

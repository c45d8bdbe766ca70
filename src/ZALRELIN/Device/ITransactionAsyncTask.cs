namespace ZALRELIN.Device
{
    /// <summary>
    /// A save task that runs inside a database transaction of its owner's sync task.
    /// </summary>
    public interface ITransactionAsyncTask
    {
        /// <summary>
        /// Whether the save must also update the stored item count.
        /// </summary>
        bool WithCount { get; }
    }
}

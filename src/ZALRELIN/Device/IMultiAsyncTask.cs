using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A task made of other tasks, run in order.
    /// </summary>
    public interface IMultiAsyncTask
    {
        /// <summary>
        /// The tasks it runs, in their order.
        /// </summary>
        IEnumerable<IAsyncTask> Tasks { get; }
    }
}

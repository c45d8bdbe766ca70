using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A started task that can be waited for with a time limit and tells whether it succeeded.
    /// </summary>
    public interface IAsyncTask2 : IAsyncTask, IDisposable
    {
        bool IsCompleted { get; }

        bool IsSuccess { get; }

        /// <summary>
        /// Blocks until the task has completed or the time (ms) is up; true when it succeeded.
        /// </summary>
        bool WaitDone(int millisecondsTimeout);
    }
}

using System.ComponentModel;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A task that runs in the background once started, can be cancelled and waited for, and
    /// reports its progress.
    /// </summary>
    public interface IAsyncTask
    {
        /// <summary>
        /// Raised when the progress percentage of the task changes.
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Starts the task in the background.
        /// </summary>
        void Start();

        /// <summary>
        /// Asks the task to stop; the task completes as cancelled.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Blocks until the task has completed; returns true when it completed successfully.
        /// </summary>
        bool WaitDone();
    }
}

using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A task with no work of its own: it is completed from outside with <see cref="Complete"/>
    /// and the success set in <see cref="AsyncTask.IsSuccess"/> (for example when an awaited
    /// event arrives). It can be waited for without being started; when it is started, its work
    /// only waits for that completion (or for a cancel).
    /// </summary>
    public class BaseAsyncTask : AsyncTask
    {
        private readonly ManualResetEvent completeEvent = new ManualResetEvent(false);

        public BaseAsyncTask(SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
        }

        /// <summary>
        /// Completes the task with the current IsSuccess; later calls are ignored.
        /// </summary>
        protected void Complete()
        {
            FireCompleted(IsSuccess);
            completeEvent.Set();
        }

        protected override bool OnWork(object workUserState)
        {
            while (!completeEvent.WaitOne(100))
            {
                if (IsCancelled)
                {
                    return false;
                }
            }
            return IsSuccess;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                completeEvent.Close();
            }
            base.Dispose(disposing);
        }
    }
}

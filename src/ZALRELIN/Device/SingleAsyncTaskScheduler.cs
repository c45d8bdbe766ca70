using System.Collections.Generic;
using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Runs the tasks added to it one at a time, in the order they were added: a task that starts
    /// waits until every task added before it has finished. A task with AutoStart set is started
    /// when added.
    /// </summary>
    public class SingleAsyncTaskScheduler : IAsyncTaskScheduler
    {
        private readonly List<AsyncTask> queue = new List<AsyncTask>();

        public bool Add(ISchedulableAsyncTask task)
        {
            AsyncTask asyncTask = task as AsyncTask;
            if (asyncTask == null)
            {
                return false;
            }
            lock (queue)
            {
                if (queue.Contains(asyncTask) || asyncTask.IsCompleted)
                {
                    return false;
                }
                queue.Add(asyncTask);
                asyncTask.SetScheduler(this);
            }
            if (asyncTask.AutoStart)
            {
                asyncTask.Start(false);
            }
            return true;
        }

        /// <summary>
        /// Blocks until <paramref name="task"/> is the first of the queue, or it is cancelled.
        /// </summary>
        internal void WaitTurn(AsyncTask task)
        {
            lock (queue)
            {
                while (queue.Count > 0 && queue[0] != task && queue.Contains(task) && !task.IsCancelled)
                {
                    Monitor.Wait(queue, 200);
                }
            }
        }

        /// <summary>
        /// Takes a finished (or dropped) task out of the queue and lets the next one run.
        /// </summary>
        internal void Remove(AsyncTask task)
        {
            lock (queue)
            {
                queue.Remove(task);
                Monitor.PulseAll(queue);
            }
        }
    }
}

using System.Collections.Generic;
using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Runs the tasks added to it in the order added, at most MaxParallelTaskCount at a time: a
    /// task is started when a slot is free, and its slot frees when it is done. A task that does
    /// not start itself (AutoStart false) is left to its owner to start and holds a slot until done.
    /// </summary>
    public class AsyncTaskParallelScheduler : IParallelAsyncTaskScheduler
    {
        private readonly Queue<ISchedulableAsyncTask> waiting = new Queue<ISchedulableAsyncTask>();
        private readonly List<ISchedulableAsyncTask> running = new List<ISchedulableAsyncTask>();
        private int maxParallelTaskCount;

        public AsyncTaskParallelScheduler(int maxParallelTaskCount)
        {
            this.maxParallelTaskCount = maxParallelTaskCount < 1 ? 1 : maxParallelTaskCount;
        }

        public int MaxParallelTaskCount
        {
            get { return maxParallelTaskCount; }
            set
            {
                lock (waiting)
                {
                    maxParallelTaskCount = value < 1 ? 1 : value;
                }
                Pump();
            }
        }

        /// <summary>
        /// False for null, a completed task or one already added.
        /// </summary>
        public bool Add(ISchedulableAsyncTask task)
        {
            if (task == null || task.IsCompleted)
            {
                return false;
            }
            lock (waiting)
            {
                if (waiting.Contains(task) || running.Contains(task))
                {
                    return false;
                }
                waiting.Enqueue(task);
            }
            Pump();
            return true;
        }

        private void Pump()
        {
            List<ISchedulableAsyncTask> toStart = new List<ISchedulableAsyncTask>();
            lock (waiting)
            {
                while (waiting.Count > 0 && running.Count < maxParallelTaskCount)
                {
                    ISchedulableAsyncTask task = waiting.Dequeue();
                    running.Add(task);
                    toStart.Add(task);
                }
            }
            foreach (ISchedulableAsyncTask task in toStart)
            {
                if (task.AutoStart)
                {
                    task.Start();
                }
                ThreadPool.QueueUserWorkItem(WaitDone, task);
            }
        }

        private void WaitDone(object state)
        {
            ISchedulableAsyncTask task = (ISchedulableAsyncTask)state;
            try
            {
                task.WaitDone();
            }
            finally
            {
                lock (waiting)
                {
                    running.Remove(task);
                }
                Pump();
            }
        }
    }
}

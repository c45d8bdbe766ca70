using System;
using System.Threading;

using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Tasks
{
    /// <summary>
    /// One piece of device work. The body runs once, either on the thread pool
    /// (<see cref="Execute"/>) or on the thread of a task that invokes it
    /// (<see cref="Invoke"/>); when it returns, the result is set, the parent is told and the
    /// callback is called.
    /// </summary>
    internal class DeviceTask : IDeviceTask
    {
        /// <summary>
        /// The progress one <see cref="Done"/> adds; the last percent is left to completion.
        /// </summary>
        private const int StepPercent = 10;

        private readonly TaskBody body;
        private readonly TaskCallback callback;
        private readonly object data;
        private readonly ManualResetEvent doneEvent = new ManualResetEvent(false);
        private ParentTask parent;
        private int started;
        private int progress;
        private volatile TaskResult result = TaskResult.None;

        public DeviceTask(TaskBody body, object data)
            : this(body, null, null, data)
        {
        }

        /// <summary>
        /// With a parent, the task becomes one of its children and counts towards its progress.
        /// </summary>
        public DeviceTask(TaskBody body, ParentTask parent, TaskCallback callback, object data)
        {
            this.body = body;
            this.callback = callback;
            this.data = data;
            if (parent != null)
            {
                parent.Add(this);
            }
        }

        internal ParentTask Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public object Data
        {
            get { return data; }
        }

        public bool IsStarted
        {
            get { return started != 0; }
        }

        public bool IsCompleted
        {
            get { return result != TaskResult.None; }
        }

        public TaskResult Result
        {
            get { return result; }
        }

        public int Progress
        {
            get { return progress; }
            set { progress = Math.Max(0, Math.Min(100, value)); }
        }

        /// <summary>
        /// Starts the body on the thread pool; does nothing when the task has already started.
        /// </summary>
        public void Execute()
        {
            if (TryBegin())
            {
                ThreadPool.QueueUserWorkItem(delegate { RunBody(); });
            }
        }

        /// <summary>
        /// Runs the body on the calling thread, or waits for it when it has already started
        /// elsewhere; true when it ended with <see cref="TaskResult.Done"/>.
        /// </summary>
        internal bool Run()
        {
            if (TryBegin())
            {
                RunBody();
            }
            else
            {
                doneEvent.WaitOne();
            }
            return result == TaskResult.Done;
        }

        /// <summary>
        /// Runs another task as part of this one, on this thread, and tells whether it succeeded.
        /// </summary>
        public bool Invoke(IDeviceTask task)
        {
            DeviceTask deviceTask = task as DeviceTask;
            if (deviceTask != null)
            {
                return deviceTask.Run();
            }
            return task != null && task.Wait(Timeout.Infinite);
        }

        /// <summary>
        /// Starts another task (if nobody has yet) and waits for it; true when it succeeded.
        /// </summary>
        public bool StartInvoke(IDeviceTask task)
        {
            DeviceTask deviceTask = task as DeviceTask;
            if (deviceTask != null)
            {
                deviceTask.Execute();
            }
            return task != null && task.Wait(Timeout.Infinite);
        }

        /// <summary>
        /// Marks one phase of the body as finished and moves the progress on.
        /// </summary>
        public void Done()
        {
            Progress = Math.Min(99, progress + StepPercent);
        }

        public bool Wait(int millisecondsTimeout)
        {
            if (!doneEvent.WaitOne(millisecondsTimeout))
            {
                return false;
            }
            return result == TaskResult.Done;
        }

        /// <summary>
        /// The work itself: the body given to the constructor (no body counts as success).
        /// </summary>
        protected virtual bool OnRun(object data)
        {
            return body == null || body(this, data);
        }

        private bool TryBegin()
        {
            return Interlocked.CompareExchange(ref started, 1, 0) == 0;
        }

        private void RunBody()
        {
            bool success = false;
            Exception error = null;
            try
            {
                success = OnRun(data);
            }
            catch (Exception e)
            {
                error = e;
                Loger.WriteLine(string.Format("DeviceTask Exception:{0}", e.Message), LogLevel.Error);
            }
            Complete(success, error);
        }

        /// <summary>
        /// Sets the result once, releases the waiters, tells the parent and calls the callback.
        /// </summary>
        protected void Complete(bool success, Exception error)
        {
            Interlocked.Exchange(ref started, 1);
            if (success)
            {
                progress = 100;
            }
            result = success ? TaskResult.Done : TaskResult.Failed;
            doneEvent.Set();
            ParentTask owner = parent;
            if (owner != null)
            {
                owner.OnChildCompleted(this);
            }
            if (callback != null)
            {
                callback(this, new TaskEventArgs(result, data, error));
            }
        }
    }
}

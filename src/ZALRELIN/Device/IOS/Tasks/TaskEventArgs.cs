using System;

namespace ZALRELIN.Device.IOS.Tasks
{
    /// <summary>
    /// The outcome handed to a <see cref="TaskCallback"/>.
    /// </summary>
    internal class TaskEventArgs : EventArgs
    {
        private readonly TaskResult result;
        private readonly object data;
        private readonly Exception error;

        public TaskEventArgs(TaskResult result, object data, Exception error)
        {
            this.result = result;
            this.data = data;
            this.error = error;
        }

        public TaskResult Result
        {
            get { return result; }
        }

        /// <summary>The data the task was created with.</summary>
        public object Data
        {
            get { return data; }
        }

        /// <summary>The exception that ended the body, if any.</summary>
        public Exception Error
        {
            get { return error; }
        }
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A step of connecting to a device. A handler does its part of the connection inside
    /// <see cref="Task"/> and reports the outcome in <see cref="Status"/>.
    /// </summary>
    public class DeviceConnectionEventArgs : EventArgs
    {
        private readonly DeviceConnectionToStatus toStatus;
        private readonly IAsyncTaskExecution task;
        private DeviceConnectionStatus status;

        public DeviceConnectionEventArgs(DeviceConnectionToStatus toStatus, IAsyncTaskExecution task)
        {
            this.toStatus = toStatus;
            this.task = task;
        }

        /// <summary>
        /// The state the connection is being taken to.
        /// </summary>
        public DeviceConnectionToStatus ToStatus
        {
            get { return toStatus; }
        }

        /// <summary>
        /// The running connect task, for progress, cancellation and sub-tasks.
        /// </summary>
        public IAsyncTaskExecution Task
        {
            get { return task; }
        }

        public DeviceConnectionStatus Status
        {
            get { return status; }
            set { status = value; }
        }
    }
}

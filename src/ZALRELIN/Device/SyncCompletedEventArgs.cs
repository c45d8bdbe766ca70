using System;
using System.ComponentModel;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The outcome of a finished task: its <see cref="SyncResult"/>, error code and text, the
    /// exception that ended it (if any), the object it produced and the caller's user state.
    /// </summary>
    public class SyncCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly SyncResult result;
        private readonly int errorCode;
        private readonly string errorText;
        private readonly object syncResult;

        public SyncCompletedEventArgs(object userState, SyncResult result)
            : this(userState, result, 0, null)
        {
        }

        public SyncCompletedEventArgs(object userState, SyncResult result, int errorCode, string errorText)
            : this(userState, result, errorCode, errorText, null, null)
        {
        }

        /// <summary>
        /// Full form used by the tasks: <paramref name="error"/> is the exception caught from the
        /// work, <paramref name="syncResult"/> the object the work produced.
        /// </summary>
        public SyncCompletedEventArgs(object userState, SyncResult result, int errorCode, string errorText, Exception error, object syncResult)
            : base(error, result == Device.SyncResult.Cancel, userState)
        {
            this.result = result;
            this.errorCode = errorCode;
            this.errorText = errorText ?? (error != null ? error.Message : null);
            this.syncResult = syncResult;
        }

        /// <summary>
        /// How the task ended.
        /// </summary>
        public SyncResult Result
        {
            get { return result; }
        }

        /// <summary>
        /// The object the task produced (for a mobilesync request, the device's answer).
        /// </summary>
        public object SyncResult
        {
            get { return syncResult; }
        }

        public int ErrorCode
        {
            get { return errorCode; }
        }

        public string ErrorText
        {
            get { return errorText; }
        }

        /// <summary>
        /// True when the task ended with success.
        /// </summary>
        public bool IsSuccessCompleted
        {
            get { return result == Device.SyncResult.Success; }
        }

        /// <summary>
        /// The result as a <see cref="TaskCompletedStatus"/>.
        /// </summary>
        public TaskCompletedStatus Status
        {
            get
            {
                switch (result)
                {
                    case Device.SyncResult.Success:
                        return TaskCompletedStatus.Success;
                    case Device.SyncResult.Failed:
                        return TaskCompletedStatus.Failed;
                    case Device.SyncResult.Cancel:
                        return TaskCompletedStatus.Cancel;
                    default:
                        return TaskCompletedStatus.None;
                }
            }
        }
    }
}

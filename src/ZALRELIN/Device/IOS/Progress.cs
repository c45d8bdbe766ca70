using System;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A plain <see cref="IProgress"/> for a synchronous copy or edit: it keeps the percent, the
    /// result and the error, and raises <see cref="Complete"/> once the work has finished. Work
    /// that ends without setting a result of its own (still Doing) counts as a success.
    /// </summary>
    public class Progress : IProgress
    {
        private readonly object syncRoot = new object();
        private int percent;
        private bool userAbort;
        private string errorText = string.Empty;
        private int errorCode;
        private SyncResult syncResult = SyncResult.Doing;

        /// <summary>Raised by <see cref="FireComplete"/>.</summary>
        public event EventHandler Complete;

        /// <summary>Raised when the percent changes.</summary>
        public event EventHandler ProgressChanged;

        public void OnProgress(int percent)
        {
            percent = Math.Max(0, Math.Min(100, percent));
            if (this.percent != percent)
            {
                this.percent = percent;
                EventHandler handler = ProgressChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        public int ProgressPercentage
        {
            get { return percent; }
        }

        public void FireComplete()
        {
            lock (syncRoot)
            {
                if (syncResult == SyncResult.Doing)
                {
                    syncResult = SyncResult.Succeed;
                }
            }
            EventHandler handler = Complete;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Asks the work to stop; it sees <see cref="UserAbort"/> at its next check.
        /// </summary>
        public void Abort()
        {
            lock (syncRoot)
            {
                userAbort = true;
            }
        }

        public object SyncRoot
        {
            get { return syncRoot; }
        }

        public bool UserAbort
        {
            get { return userAbort; }
        }

        public string ErrorText
        {
            get { return errorText; }
            set { errorText = value ?? string.Empty; }
        }

        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        public SyncResult SyncResult
        {
            get { return syncResult; }
            set { syncResult = value; }
        }
    }
}

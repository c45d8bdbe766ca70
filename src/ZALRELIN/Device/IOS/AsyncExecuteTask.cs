using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A task whose work (<see cref="OnExecute"/>) is run by whoever calls <see cref="Execute"/>,
    /// typically a delegate's BeginInvoke thread. The work reports through the task as its
    /// <see cref="IProgress"/> and ends with <see cref="FireComplete"/>; the task then completes
    /// with that result, and the completion handler is the caller's only news of it.
    /// </summary>
    internal abstract class AsyncExecuteTask : AsyncTask, IProgress
    {
        private readonly object sender;

        /// <summary>The result the work sets; still Doing when it set none.</summary>
        protected SyncResult m_syncResult = SyncResult.Doing;

        /// <summary>The error text the work sets.</summary>
        protected string m_errorText = string.Empty;

        protected AsyncExecuteTask(object sender, object userState, SyncCompletedHandler completed)
            : base(completed, userState)
        {
            this.sender = sender;
        }

        /// <summary>The object on whose behalf the task runs.</summary>
        public object Sender
        {
            get { return sender; }
        }

        /// <summary>
        /// Runs the work on the calling thread and completes the task; a task that has already
        /// started is not run again.
        /// </summary>
        public void Execute()
        {
            Start(true);
        }

        /// <summary>
        /// The work. It sets <see cref="m_syncResult"/> (or leaves it Doing for success) and calls
        /// <see cref="FireComplete"/> at its end.
        /// </summary>
        protected abstract void OnExecute();

        protected override bool OnWork(object workUserState)
        {
            m_syncResult = SyncResult.Doing;
            OnExecute();
            return m_syncResult == SyncResult.Succeed;
        }

        /// <summary>
        /// Ends the work: a result still Doing becomes Succeed, and the error text is handed to the
        /// task.
        /// </summary>
        public void FireComplete()
        {
            lock (SyncRoot)
            {
                if (m_syncResult == SyncResult.Doing)
                {
                    m_syncResult = SyncResult.Succeed;
                }
                if (!string.IsNullOrEmpty(m_errorText))
                {
                    ErrorText = m_errorText;
                }
            }
        }

        /// <summary>The result of the work.</summary>
        public new SyncResult SyncResult
        {
            get { return m_syncResult; }
            set { m_syncResult = value; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        /// <summary>True once the task was cancelled.</summary>
        public bool UserAbort
        {
            get { return IsCancelled; }
        }

        public int ProgressPercentage
        {
            get { return LastPercent; }
        }
    }
}

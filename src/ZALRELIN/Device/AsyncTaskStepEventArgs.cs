using System.ComponentModel;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A step of a task that asks the caller (e.g. for the backup password): the handler sets
    /// <see cref="CancelEventArgs.Cancel"/> when the user cancels, and hands back its answer in
    /// <see cref="StepUserState"/>.
    /// </summary>
    public class AsyncTaskStepEventArgs : CancelEventArgs, IAsyncTaskStepEventArgs
    {
        public AsyncTaskStepEventArgs(string stepName, TaskStep step, string reason, bool retry)
        {
            StepName = stepName;
            Step = step;
            StepState = reason;
            Retry = retry;
        }

        public string StepName { get; private set; }

        public TaskStep Step { get; private set; }

        /// <summary>
        /// Why the step asks (again), e.g. "password error"; empty the first time.
        /// </summary>
        public object StepState { get; private set; }

        public bool Retry { get; private set; }

        /// <summary>
        /// The handler's answer for the step.
        /// </summary>
        public object StepUserState { get; set; }

        double IAsyncTaskStepEventArgs.Weight
        {
            get { return 0d; }
        }

        int IAsyncTaskStepEventArgs.Index
        {
            get { return 0; }
        }

        TaskCompletedStatus IAsyncTaskStepEventArgs.Status
        {
            get { return TaskCompletedStatus.None; }
        }
    }
}

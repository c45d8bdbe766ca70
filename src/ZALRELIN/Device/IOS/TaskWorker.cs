using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A task whose work (<see cref="DoInBackGround"/>) is split into steps: the worker sets
    /// <see cref="TotalSteps"/>, and each step counts its share (<see cref="UpdateStep"/>) of the
    /// progress, either directly or by running a sub-task as the step.
    /// </summary>
    internal abstract class TaskWorker : AsyncTask
    {
        private int totalSteps;

        protected TaskWorker(SyncCompletedHandler handler, object userData)
            : base(handler, userData)
        {
        }

        /// <summary>
        /// The work. The base succeeds unless the task was cancelled, so subclasses end with
        /// <c>result &amp;&amp; base.DoInBackGround(arg)</c>.
        /// </summary>
        protected virtual bool DoInBackGround(object arg)
        {
            return !IsCancelled;
        }

        protected override bool OnWork(object workUserState)
        {
            return DoInBackGround(workUserState);
        }

        /// <summary>The number of steps the work is split into (0: one step).</summary>
        public int TotalSteps
        {
            get { return totalSteps; }
            set { totalSteps = value; }
        }

        /// <summary>The share (0..1) of the progress one step counts.</summary>
        public double UpdateStep
        {
            get { return totalSteps > 0 ? 1d / totalSteps : 1d; }
        }

        public bool IsCanceled
        {
            get { return IsCancelled; }
        }

        /// <summary>Counts one step done.</summary>
        public void PerformOneStep()
        {
            QuickPerformStep(UpdateStep);
        }

        /// <summary>Counts <paramref name="weight"/> (a share of the whole) done.</summary>
        public void QuickPerformStep(double weight)
        {
            OnProgressIncrementWeight(weight);
        }

        /// <summary>Runs <paramref name="step"/> as one step of this task.</summary>
        public bool PerformStep(IAsyncTask step)
        {
            return PerformStep(step, null, 0, UpdateStep);
        }

        /// <summary>
        /// Runs <paramref name="step"/> on this thread as a child of this task (a cancel reaches
        /// it), counts <paramref name="weight"/> of the progress once it is done, and tells
        /// whether it succeeded. With a step name, the step is reported as a named step.
        /// </summary>
        public bool PerformStep(IAsyncTask step, string stepName, int index, double weight)
        {
            if (step == null || IsCancelled)
            {
                return false;
            }
            if (stepName != null)
            {
                return ExecuteTask(step, stepName, (TaskStep)index, null, weight);
            }
            return ExecuteTask(step, weight);
        }

        /// <summary>
        /// Runs <paramref name="step"/> as a child without counting progress; the caller counts
        /// the step itself.
        /// </summary>
        public bool ExecuteStep(IAsyncTask step)
        {
            if (step == null || IsCancelled)
            {
                return false;
            }
            return ExecuteTask(step, 0d);
        }

        /// <summary>
        /// Puts the whole local backup that holds <paramref name="dataBasePath"/> back onto the
        /// device (for devices without partial restore), as one step; a finished restore is
        /// reported to the device info.
        /// </summary>
        protected bool RestoreFullBackup(AMDeviceInfo deviceInfo, string dataBasePath)
        {
            string backupPath = Path.GetDirectoryName(dataBasePath);
            string rootPath = Path.GetDirectoryName(backupPath);
            IAsyncTask2 restore = AppleMobileBackup.Restore(deviceInfo.UniqueId, rootPath, null, null, null);
            bool result = PerformStep(restore);
            if (result)
            {
                deviceInfo.FinishRestore(this, true);
            }
            return result;
        }
    }
}

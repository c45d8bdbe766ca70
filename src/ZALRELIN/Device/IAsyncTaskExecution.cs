namespace ZALRELIN.Device
{
    /// <summary>
    /// The running side of a task handed to code that works on its behalf: it runs and waits for
    /// sub-tasks in shares of the task's progress, reports steps and tells when the task is
    /// cancelled.
    /// </summary>
    public interface IAsyncTaskExecution
    {
        bool IsCancelled { get; }

        bool ExecuteTask(AsyncTask task, string stepName, TaskStep step, double weight);

        bool ExecuteTask(IAsyncTask task, double weight);

        bool WaitTaskDone(IAsyncTask task, int millisecondsTimeout, string stepName, TaskStep step, string message, double weight);

        void OnStepChanging(string stepName, TaskStep step);

        void OnStepChanged(int step, double weight);
    }
}

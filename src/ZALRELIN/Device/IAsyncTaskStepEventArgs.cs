namespace ZALRELIN.Device
{
    /// <summary>
    /// A step change of a task, as passed on from a sub-task (e.g. a backup's steps to its
    /// handlers).
    /// </summary>
    public interface IAsyncTaskStepEventArgs
    {
        string StepName { get; }

        TaskStep Step { get; }

        object StepState { get; }

        double Weight { get; }

        int Index { get; }

        TaskCompletedStatus Status { get; }
    }
}

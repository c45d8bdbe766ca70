namespace ZALRELIN.Device
{
    /// <summary>
    /// A task a scheduler can order: it is started by the scheduler when <see cref="AutoStart"/>
    /// is set, and can be waited for.
    /// </summary>
    public interface ISchedulableAsyncTask : IAsyncTask
    {
        bool AutoStart { get; }

        bool IsCompleted { get; }
    }
}

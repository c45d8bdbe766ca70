using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A task is a command task (<see cref="ICmdAsyncTask"/>), so that a
    /// <see cref="MultiAsyncTask"/> can run it in its ordered run and a
    /// <see cref="Synchronizer"/> can queue it. The members are in AsyncTask.cs.
    /// </summary>
    public partial class AsyncTask : ICmdAsyncTask
    {
    }
}

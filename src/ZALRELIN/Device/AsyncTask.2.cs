using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A task is the command task of the device layer (<see cref="ICmdAsyncTask"/>): its members
    /// (Execute, Complete, Executing, Executed, the IProgress and IAsyncResult members) are in
    /// AsyncTask.cs; the interface is named here because it belongs to the main version.
    /// </summary>
    public partial class AsyncTask : ICmdAsyncTask
    {
    }
}

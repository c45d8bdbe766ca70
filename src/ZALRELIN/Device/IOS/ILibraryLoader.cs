using ZALRELIN.Device.IOS.Tasks;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A library that is read from, written to and cleared on the device by tasks.
    /// </summary>
    internal interface ILibraryLoader
    {
        IDeviceTask LoadMediaLibrary(TaskCallback callback, object data);

        IDeviceTask SyncMediaLibrary(TaskCallback callback, object data);

        IDeviceTask ClearMediaLibrary(TaskCallback callback, object data);
    }
}

using ZALRELIN.Device.IOS.Tasks;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The media library of a device as a whole: its categories, the actions on it and a version
    /// that changes with every load.
    /// </summary>
    internal interface IMediaLibrary
    {
        IMediaLibraryGroupCollection Groups { get; }

        int SyncVersion { get; }

        IDeviceTask PerformAction(LibraryAction action, TaskCallback callback, object data);

        IDeviceTask RevertAction(LibraryAction action, TaskCallback callback, object data);
    }
}

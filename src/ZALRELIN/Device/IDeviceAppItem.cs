using System.Drawing;

namespace ZALRELIN.Device
{
    /// <summary>
    /// An app installed on the device.
    /// </summary>
    public interface IDeviceAppItem
    {
        /// <summary>
        /// The bundle identifier.
        /// </summary>
        string PackageName { get; }

        string DisplayName { get; }

        string Version { get; }

        IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState);

        IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState);
    }
}

using System.Drawing;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A media item that has a thumbnail image.
    /// </summary>
    public interface IThumbnailMedia
    {
        /// <summary>
        /// Writes the thumbnail, at about the given size, into the storage.
        /// </summary>
        IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState);
    }
}

using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The albums of the device photo library.
    /// </summary>
    public interface IPhotoFolderList : IList<IPhotoFolder>
    {
        /// <summary>
        /// The camera roll album; null when the device has none.
        /// </summary>
        IPhotoFolder CameraFolder { get; }

        /// <summary>
        /// The album with this path (compared without case); null when there is none.
        /// </summary>
        IPhotoFolder Find(string path);
    }
}

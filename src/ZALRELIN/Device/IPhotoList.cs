using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The photos of one album.
    /// </summary>
    public interface IPhotoList : IList<IPhoto>
    {
        /// <summary>
        /// The photo with this id (its UID); null when there is none.
        /// </summary>
        IPhoto Find(object id);
    }
}

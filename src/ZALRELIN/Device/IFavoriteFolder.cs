using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A favourite album: a user album or a smart album of the device, holding references to
    /// photos of the library.
    /// </summary>
    public interface IFavoriteFolder
    {
        string Title { get; }

        /// <summary>
        /// Its items, one a photo.
        /// </summary>
        IEnumerable Items { get; }
    }
}

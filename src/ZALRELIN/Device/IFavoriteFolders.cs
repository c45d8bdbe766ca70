using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The favourite albums of the device photo library.
    /// </summary>
    public interface IFavoriteFolders : IEnumerable<IFavoriteFolder>
    {
    }
}

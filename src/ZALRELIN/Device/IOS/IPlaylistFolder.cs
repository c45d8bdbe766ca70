using System.Collections;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The playlists of a media library.
    /// </summary>
    internal interface IPlaylistFolder : IEnumerable
    {
    }
}

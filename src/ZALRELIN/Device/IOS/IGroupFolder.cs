using System.Collections;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The artists, albums or genres of a media library.
    /// </summary>
    internal interface IGroupFolder : IEnumerable
    {
    }
}

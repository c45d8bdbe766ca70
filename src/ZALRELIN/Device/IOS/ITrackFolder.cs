using System.Collections;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The tracks of a media library.
    /// </summary>
    internal interface ITrackFolder : IEnumerable
    {
        int Count { get; }
    }
}

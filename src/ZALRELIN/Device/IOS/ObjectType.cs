using System;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// What an object of the track folder of a device media library is.
    /// </summary>
    [Flags]
    internal enum ObjectType
    {
        None = 0,
        /// <summary>A playlist kept in the track folder.</summary>
        MediaPlaylist = 0x1,
        /// <summary>A podcast playlist kept in the track folder.</summary>
        PodcastPlaylist = 0x2
    }
}

using System;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Kinds of a device library playlist (container); one playlist can have several.
    /// </summary>
    [Flags]
    internal enum PlaylistType
    {
        None = 0,
        Folder = 0x1,
        Podcast = 0x2,
        Genius = 0x4,
        Invisible = 0x8,
        Shuffled = 0x10,
        Reversed = 0x20,
        Album = 0x40,
    }
}

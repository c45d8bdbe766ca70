using System;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Extra marks of a media group.
    /// </summary>
    [Flags]
    internal enum MediaGroupFlags
    {
        None = 0
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Which entries of a directory a listing gives.
    /// </summary>
    [Flags]
    public enum SearchContentOptions
    {
        Files = 1,
        Directories = 2,
    }
}

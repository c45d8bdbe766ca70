using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The access a device file grants, as flags.
    /// </summary>
    [Flags]
    public enum FileAttribute
    {
        Readable = 1,
        Writable = 2,
        Executable = 4,
        Hidden = 8,
    }
}

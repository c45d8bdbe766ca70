using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Access asked for when a device file is opened as a stream; the same values as
    /// System.IO.FileAccess.
    /// </summary>
    [Flags]
    public enum FileStreamAccess
    {
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write,
    }
}

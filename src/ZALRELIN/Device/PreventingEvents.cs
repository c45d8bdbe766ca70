using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The connection events held back while a task works on the connection.
    /// </summary>
    [Flags]
    public enum PreventingEvents
    {
        None = 0,
        ConnectStatusChanged = 1,
        SyncStatusChanged = 2,
        All = ConnectStatusChanged | SyncStatusChanged,
    }
}

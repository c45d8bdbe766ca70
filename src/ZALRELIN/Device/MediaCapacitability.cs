using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// What a media manager can do with its items, one bit a capability.
    /// </summary>
    [Flags]
    public enum MediaCapacitability
    {
        None = 0,
        ReadOnly = 0x1,
        UseBuiltin = 0x2,
        Show = 0x4,
        Getable = 0x8,
        Puttable = 0x10,
        Import = 0x20,
        Export = 0x40,
        Rename = 0x80,
        Backup = 0x100,
        Recording = 0x200,
        CanSortable = 0x400,
        CanNewAlbum = 0x800,
        CanDelAlbum = 0x1000,
        CanSetCover = 0x2000,
        CanSetAlbumName = 0x4000,
    }
}

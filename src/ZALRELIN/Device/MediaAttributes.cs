using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// State and permission bits of a media item or folder. Names that mean the same bit share its
    /// value (Read and CanRead, Write and CanWrite, Add and CanAddItem, Delete and CanDelete,
    /// IsNewAdded and NewAdded, IsUploading and Uploading, IsDeleted and Deleted).
    /// </summary>
    [Flags]
    public enum MediaAttributes
    {
        None = 0,
        Read = 0x1,
        CanRead = Read,
        Write = 0x2,
        CanWrite = Write,
        Add = 0x4,
        CanAddItem = Add,
        Delete = 0x8,
        CanDelete = Delete,
        CanRename = 0x10,
        CanRemoveItem = 0x20,
        System = 0x40,
        OnIOS = 0x80,
        CompoundMediaFolder = 0x100,
        ThumbnailCandidate = 0x200,
        CameraRoll = 0x400,
        IsNew = 0x800,
        IsNewAdded = 0x1000,
        NewAdded = IsNewAdded,
        IsUpdated = 0x2000,
        IsUploading = 0x4000,
        Uploading = IsUploading,
        IsDeleted = 0x8000,
        Deleted = IsDeleted,
        Edited = 0x10000,
        Incremental = 0x20000,
        AppRingtone = 0x40000,
        CommdondRingtone = 0x80000,
    }
}

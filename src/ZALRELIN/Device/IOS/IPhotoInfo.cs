/*
 * Read-only view of one media item's id, title, path, size, category, create and modify times,
 * type, duration and UID.
 */
using System;

namespace ZALRELIN.Device.IOS
{
    public interface IPhotoInfo
    {
        int Id { get; }

        string Title { get; }

        string Path { get; }

        long Size { get; }

        MediaCategoryType Category { get; }

        DateTime CreateTime { get; }

        DateTime ModifyTime { get; }

        PhotoType Type { get; }

        double Duration { get; }

        string UID { get; }
    }
}

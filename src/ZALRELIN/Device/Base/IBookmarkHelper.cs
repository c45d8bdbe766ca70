using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Comparison of bookmarks, used to tell whether a recovered row is already in the list.
    /// </summary>
    public static class IBookmarkHelper
    {
        /// <summary>
        /// Two bookmarks are the same when type, title and url match (titles and urls compared
        /// exactly, null equal to empty).
        /// </summary>
        public static bool Equal(IBookmark item, BaseIOSBookmarkRecord record)
        {
            if (item == null || record == null)
            {
                return false;
            }
            return item.Type == record.type
                && string.Equals(item.Title ?? string.Empty, record.title ?? string.Empty, StringComparison.Ordinal)
                && string.Equals(item.Url ?? string.Empty, record.url ?? string.Empty, StringComparison.Ordinal);
        }
    }
}

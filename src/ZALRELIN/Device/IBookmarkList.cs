namespace ZALRELIN.Device
{
    /// <summary>
    /// The device's bookmarks.
    /// </summary>
    public interface IBookmarkList
    {
        int Count { get; }
        IBookmark Add(string title, string url, int parentId, BookmarkType type);
        IBookmark Find(int id);
        int GetNoPresetCount();
    }
}

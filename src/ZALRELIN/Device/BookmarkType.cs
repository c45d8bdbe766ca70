namespace ZALRELIN.Device
{
    /// <summary>
    /// Kind of a bookmark row. The values are the "type" column of the device's Bookmarks.db
    /// (0 = a link, 1 = a folder); URL and Folder are the names the sync code uses for the same two.
    /// </summary>
    public enum BookmarkType
    {
        Bookmark = 0,
        BookmarkDir = 1,
        URL = Bookmark,
        Folder = BookmarkDir,
    }
}

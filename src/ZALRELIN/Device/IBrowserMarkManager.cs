namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the browser bookmarks of the device.
    /// </summary>
    public interface IBrowserMarkManager
    {
        IBookmarkList Bookmarks { get; }
    }
}

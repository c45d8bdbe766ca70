namespace ZALRELIN.Device
{
    /// <summary>
    /// A Safari bookmark or bookmark folder on the device.
    /// </summary>
    public interface IBookmark
    {
        int Id { get; }
        string Title { get; set; }
        string Url { get; set; }
        int ParentId { get; set; }
        BookmarkType Type { get; }
        BookmarkKind Kind { get; }
        int Position { get; set; }
    }
}

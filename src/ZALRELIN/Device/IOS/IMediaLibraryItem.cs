namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A media category of a library: its position, its display name and the category itself.
    /// </summary>
    internal interface IMediaLibraryItem
    {
        int Index { get; }

        string GroupName { get; }

        MediaCategoryType CategoryType { get; }
    }
}

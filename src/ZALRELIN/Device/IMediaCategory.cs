namespace ZALRELIN.Device
{
    /// <summary>
    /// A media category the device library supports (music, movies, podcasts, ...).
    /// </summary>
    public interface IMediaCategory
    {
        int Id { get; }

        string Title { get; }

        MediaCategoryType CategoryType { get; }
    }
}

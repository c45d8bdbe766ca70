namespace ZALRELIN.Device
{
    /// <summary>
    /// A manager that groups its media by artist, album and genre.
    /// </summary>
    public interface IMediaCategoryManager
    {
        IAudioCategoryList Artists { get; }

        IAudioCategoryList Albums { get; }

        IAudioCategoryList Genres { get; }
    }
}

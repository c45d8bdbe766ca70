namespace ZALRELIN.Device
{
    /// <summary>
    /// A list of audio categories (artists, albums or genres).
    /// </summary>
    public interface IAudioCategoryList
    {
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// An audio category: an artist, album or genre.
    /// </summary>
    public interface IAudioCategory
    {
    }
}

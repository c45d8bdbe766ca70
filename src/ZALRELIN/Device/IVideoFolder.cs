namespace ZALRELIN.Device
{
    /// <summary>
    /// A folder (album) of videos.
    /// </summary>
    public interface IVideoFolder
    {
        IVideoList Items { get; }
    }
}

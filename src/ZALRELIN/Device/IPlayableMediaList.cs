namespace ZALRELIN.Device
{
    /// <summary>
    /// The playable media of a media library.
    /// </summary>
    public interface IPlayableMediaList
    {
    }
}

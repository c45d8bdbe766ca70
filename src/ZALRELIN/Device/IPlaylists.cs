namespace ZALRELIN.Device
{
    /// <summary>
    /// The playlists of a media library.
    /// </summary>
    public interface IPlaylists
    {
    }
}

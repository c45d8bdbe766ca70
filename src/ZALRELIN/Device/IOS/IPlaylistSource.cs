namespace ZALRELIN.Device.IOS
{
    /// <summary>A library that offers playlists.</summary>
    internal interface IPlaylistSource
    {
        IPlaylistFolder Playlists { get; }
    }
}

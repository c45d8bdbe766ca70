namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// One track's place in a playlist.
    /// </summary>
    internal interface IPlaylistEntry
    {
        long Id { get; }
    }
}

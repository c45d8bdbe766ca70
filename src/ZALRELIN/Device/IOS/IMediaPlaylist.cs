namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A playlist of a media library.
    /// </summary>
    internal interface IMediaPlaylist
    {
        long Id { get; }
    }
}

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// An artist, album or genre of a media library.
    /// </summary>
    internal interface IMediaGroupItem
    {
        long Id { get; }
    }
}

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A track of a media library.
    /// </summary>
    internal interface IMediaItem
    {
        long Id { get; }
    }
}

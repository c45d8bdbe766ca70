namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A library that tells how the thumbnails of its media are made.
    /// </summary>
    internal interface IThumbnailSupport
    {
        ThumbnailSpec GetThumbnailSpec(MediaType mediaType, MediaCategoryType category);

        ThumbnailSpec DefaultThumbnailSpec { get; }
    }
}

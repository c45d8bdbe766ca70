namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// What the tracks of a media group share.
    /// </summary>
    internal enum MediaGroupType
    {
        Artist,
        Album,
        Genre
    }
}

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Attribute bits of a library media (PlayableMedia.Attributes) beyond those of
    /// MediaAttributes: a media put from the computer and not yet in the device library (Local),
    /// and an iTunes U media kept by the computer's library (iTunesU). They take bits
    /// MediaAttributes leaves free.
    /// </summary>
    internal static class PlayableMediaAttributes
    {
        public const MediaAttributes Local = (MediaAttributes)0x100000;
        public const MediaAttributes iTunesU = (MediaAttributes)0x200000;
    }
}

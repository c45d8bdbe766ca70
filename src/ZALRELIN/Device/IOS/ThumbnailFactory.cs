using System;
using System.Drawing;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Makes the thumbnail spec of a media type for a device's screen.
    /// </summary>
    internal static class ThumbnailFactory
    {
        /// <summary>
        /// Video thumbnails take the whole screen turned landscape; audio artwork is square, as wide
        /// as the screen's shorter side. A device without a screen (empty size) gets an empty size.
        /// </summary>
        public static ThumbnailSpec Create(Size screenSize, MediaType mediaType, ThumbnailQuality quality)
        {
            int longSide = Math.Max(screenSize.Width, screenSize.Height);
            int shortSide = Math.Min(screenSize.Width, screenSize.Height);
            Size size = Size.Empty;
            if (shortSide > 0)
            {
                size = mediaType == MediaType.Audio ? new Size(shortSide, shortSide) : new Size(longSide, shortSide);
            }
            return new ThumbnailSpec(size, mediaType, quality);
        }
    }
}

using System.Drawing;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The size, media type and quality of the thumbnails of one kind of media.
    /// </summary>
    internal class ThumbnailSpec
    {
        private readonly Size size;
        private readonly MediaType mediaType;
        private readonly ThumbnailQuality quality;

        public ThumbnailSpec(Size size, MediaType mediaType, ThumbnailQuality quality)
        {
            this.size = size;
            this.mediaType = mediaType;
            this.quality = quality;
        }

        /// <summary>Empty when the device has no screen.</summary>
        public Size Size
        {
            get { return size; }
        }

        public MediaType MediaType
        {
            get { return mediaType; }
        }

        public ThumbnailQuality Quality
        {
            get { return quality; }
        }
    }
}

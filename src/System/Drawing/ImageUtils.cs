using System.Drawing.Imaging;
using ZALRELIN.Device.Base.Photos;

namespace System.Drawing
{
    /// <summary>
    /// Placing and converting the bitmaps of photo thumbnails.
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// Copies the clip of a bitmap (e.g. an RGB555 thumbnail read from the device) into a new
        /// 32-bit ARGB bitmap.
        /// </summary>
        public static Bitmap ConvertRGB555To32(Bitmap source, Rectangle clip)
        {
            clip.Intersect(new Rectangle(Point.Empty, source.Size));
            Bitmap result = new Bitmap(Math.Max(clip.Width, 1), Math.Max(clip.Height, 1), PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(source, new Rectangle(0, 0, clip.Width, clip.Height), clip, GraphicsUnit.Pixel);
            }
            return result;
        }

        /// <summary>
        /// The rectangle an image of imageSize takes inside target under the size mode: the whole
        /// target (stretch), the fitted rectangle centred in it (in-fill), or the covering
        /// rectangle centred on it, which may overflow it (crop, out-fill).
        /// </summary>
        public static Rectangle ImageRectangleFromSizeMode(StretchSizeMode mode, Rectangle target, Size imageSize)
        {
            if (imageSize.Width <= 0 || imageSize.Height <= 0 || target.Width <= 0 || target.Height <= 0)
            {
                return target;
            }
            double sx = (double)target.Width / imageSize.Width;
            double sy = (double)target.Height / imageSize.Height;
            double scale;
            switch (mode)
            {
                case StretchSizeMode.KeepAspectInFill:
                    scale = Math.Min(sx, sy);
                    break;
                case StretchSizeMode.cropToFit:
                case StretchSizeMode.KeepAspectCrop:
                case StretchSizeMode.KeepAspectOutFill:
                    scale = Math.Max(sx, sy);
                    break;
                default:
                    return target;
            }
            int w = (int)Math.Round(imageSize.Width * scale);
            int h = (int)Math.Round(imageSize.Height * scale);
            return new Rectangle(target.X + (target.Width - w) / 2, target.Y + (target.Height - h) / 2, w, h);
        }

        /// <summary>The image encoded in the format (e.g. ImageFormat.Jpeg).</summary>
        public static byte[] GetImageData(this Image image, ImageFormat format)
        {
            using (IO.MemoryStream stream = new IO.MemoryStream())
            {
                image.Save(stream, format);
                return stream.ToArray();
            }
        }
    }
}

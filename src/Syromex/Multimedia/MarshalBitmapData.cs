using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
    /// <summary>
    /// Converts pictures between bitmaps and the form media info servers hand them over in.
    /// </summary>
    public class MarshalBitmapData : IMarshalBitmapData
    {
        private readonly int width;
        private readonly int height;
        private readonly int stride;
        private readonly byte[] data;

        public MarshalBitmapData(int width, int height, int stride, byte[] data)
        {
            this.width = width;
            this.height = height;
            this.stride = stride;
            this.data = data;
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public int Stride
        {
            get { return stride; }
        }

        public byte[] Data
        {
            get { return data; }
        }

        /// <summary>The pixels of the image, as 32-bit ARGB.</summary>
        public static MarshalBitmapData FromImage(Image image)
        {
            using (Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    int stride = Math.Abs(bits.Stride);
                    byte[] data = new byte[stride * bitmap.Height];
                    Marshal.Copy(bits.Scan0, data, 0, data.Length);
                    return new MarshalBitmapData(bitmap.Width, bitmap.Height, stride, data);
                }
                finally
                {
                    bitmap.UnlockBits(bits);
                }
            }
        }

        /// <summary>A new bitmap (32-bit ARGB) of the picture; the caller disposes it.</summary>
        public static Bitmap ToBitmap(IMarshalBitmapData source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            Bitmap bitmap = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                int row = Math.Min(Math.Abs(bits.Stride), source.Stride);
                for (int y = 0; y < source.Height; y++)
                {
                    Marshal.Copy(source.Data, y * source.Stride, IntPtr.Add(bits.Scan0, y * bits.Stride), row);
                }
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            return bitmap;
        }
    }
}

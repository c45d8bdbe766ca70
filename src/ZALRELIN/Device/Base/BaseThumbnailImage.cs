using System;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A small picture (a contact's head image) kept as its encoded bytes; the image is decoded
    /// when asked for.
    /// </summary>
    public class BaseThumbnailImage
    {
        private readonly byte[] data;

        public BaseThumbnailImage(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            this.data = data;
        }

        /// <summary>The encoded picture (JPEG, PNG, ...).</summary>
        public byte[] Data
        {
            get { return data; }
        }

        /// <summary>
        /// The decoded picture; null when the bytes are no image.
        /// </summary>
        public Image GetImage()
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(data))
                using (Image image = Image.FromStream(stream))
                {
                    return new Bitmap(image);
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}

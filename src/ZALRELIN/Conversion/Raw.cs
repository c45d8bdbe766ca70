using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Conversion
{
    /// <summary>
    /// Camera raw files (Canon CR2, Nikon NEF, Sony ARW). They are converted through GDI+, which
    /// reads the TIFF structure they are built on where it can; when it can't, the conversion
    /// reports failure and the callers copy the raw file as it is.
    /// </summary>
    public static class Raw
    {
        private static readonly string[] rawExtensions = { "cr2", "nef", "arw" };

        /// <summary>
        /// True for the extension of a raw file, with or without the dot.
        /// </summary>
        public static bool IsRawFileExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }
            string ext = extension.TrimStart('.');
            foreach (string raw in rawExtensions)
            {
                if (string.Equals(ext, raw, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the image of the raw file to dest in the given format; false (dest untouched)
        /// when the image can't be read.
        /// </summary>
        public static bool ConvertTo(Stream source, Stream dest, ImageFormat format)
        {
            Image image;
            try
            {
                image = Image.FromStream(source);
            }
            catch (ArgumentException e)
            {
                Loger.WriteLine("Raw image can't be decoded: " + e.Message, LogLevel.Error);
                return false;
            }
            catch (OutOfMemoryException e)
            {
                // GDI+ reports an unknown image format as out of memory.
                Loger.WriteLine("Raw image can't be decoded: " + e.Message, LogLevel.Error);
                return false;
            }
            using (image)
            {
                image.Save(dest, format);
            }
            return true;
        }
    }
}

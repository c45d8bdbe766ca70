using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Common;

namespace ZALRELIN.Conversion
{
    /// <summary>
    /// HEIF/HEIC images (the camera format of iOS 11 and later). GDI+ can't read them, so they
    /// are decoded with libheif (Debian's libheif1, with its libde265 HEVC decoder) and handed on
    /// as a Bitmap. When the library or a codec is missing the calls report failure (false or null)
    /// and the callers fall back to the file as it is.
    /// </summary>
    public static class HEIF
    {
        private const string LibHeif = "libheif.so.1";

        // heif_colorspace_RGB, heif_chroma_interleaved_RGBA, heif_channel_interleaved
        private const int ColorspaceRGB = 1;
        private const int ChromaInterleavedRGBA = 11;
        private const int ChannelInterleaved = 10;

        [StructLayout(LayoutKind.Sequential)]
        private struct HeifError
        {
            public int code;
            public int subcode;
            public IntPtr message;
        }

        [DllImport(LibHeif)]
        private static extern IntPtr heif_context_alloc();

        [DllImport(LibHeif)]
        private static extern void heif_context_free(IntPtr context);

        [DllImport(LibHeif)]
        private static extern HeifError heif_context_read_from_memory(IntPtr context, byte[] mem, UIntPtr size, IntPtr options);

        [DllImport(LibHeif)]
        private static extern HeifError heif_context_get_primary_image_handle(IntPtr context, out IntPtr handle);

        [DllImport(LibHeif)]
        private static extern void heif_image_handle_release(IntPtr handle);

        [DllImport(LibHeif)]
        private static extern HeifError heif_decode_image(IntPtr handle, out IntPtr image, int colorspace, int chroma, IntPtr options);

        [DllImport(LibHeif)]
        private static extern int heif_image_get_width(IntPtr image, int channel);

        [DllImport(LibHeif)]
        private static extern int heif_image_get_height(IntPtr image, int channel);

        [DllImport(LibHeif)]
        private static extern IntPtr heif_image_get_plane_readonly(IntPtr image, int channel, out int stride);

        [DllImport(LibHeif)]
        private static extern void heif_image_release(IntPtr image);

        /// <summary>
        /// True for the extensions of a HEIF file ("heic", "heif", with or without the dot).
        /// </summary>
        public static bool IsHEICFileExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }
            string ext = extension.TrimStart('.');
            return string.Equals(ext, "heic", StringComparison.OrdinalIgnoreCase)
                || string.Equals(ext, "heif", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the file name or path has a HEIF extension.
        /// </summary>
        public static bool IsHEICFile(string path)
        {
            return !string.IsNullOrEmpty(path) && IsHEICFileExtension(Path.GetExtension(path));
        }

        /// <summary>
        /// Decodes the HEIF image of the stream into a Bitmap; null when the file name is not a
        /// HEIF one or the image can't be decoded. The stream is read from its current position.
        /// </summary>
        public static Image ImageFromStream(Stream stream, string fileName)
        {
            if (stream == null || !IsHEICFile(fileName))
            {
                return null;
            }
            return Decode(stream);
        }

        /// <summary>
        /// Decodes the HEIF image of source and writes it to dest in the given format. False when
        /// it can't be decoded; dest is then untouched.
        /// </summary>
        public static bool ConvertTo(Stream source, Stream dest, ImageFormat format)
        {
            using (Bitmap bitmap = Decode(source))
            {
                if (bitmap == null)
                {
                    return false;
                }
                bitmap.Save(dest, format);
                return true;
            }
        }

        private static Bitmap Decode(Stream stream)
        {
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                data = ms.ToArray();
            }
            try
            {
                return Decode(data);
            }
            catch (DllNotFoundException e)
            {
                Loger.WriteLine("HEIF decoder not available: " + e.Message, LogLevel.Error);
            }
            catch (EntryPointNotFoundException e)
            {
                Loger.WriteLine("HEIF decoder not available: " + e.Message, LogLevel.Error);
            }
            return null;
        }

        private static Bitmap Decode(byte[] data)
        {
            IntPtr context = heif_context_alloc();
            if (context == IntPtr.Zero)
            {
                return null;
            }
            IntPtr handle = IntPtr.Zero;
            IntPtr image = IntPtr.Zero;
            try
            {
                if (heif_context_read_from_memory(context, data, (UIntPtr)(ulong)data.Length, IntPtr.Zero).code != 0
                    || heif_context_get_primary_image_handle(context, out handle).code != 0
                    || heif_decode_image(handle, out image, ColorspaceRGB, ChromaInterleavedRGBA, IntPtr.Zero).code != 0)
                {
                    Loger.WriteLine("HEIF image can't be decoded", LogLevel.Error);
                    return null;
                }
                int width = heif_image_get_width(image, ChannelInterleaved);
                int height = heif_image_get_height(image, ChannelInterleaved);
                int stride;
                IntPtr plane = heif_image_get_plane_readonly(image, ChannelInterleaved, out stride);
                if (plane == IntPtr.Zero || width <= 0 || height <= 0)
                {
                    return null;
                }
                return ToBitmap(plane, stride, width, height);
            }
            finally
            {
                if (image != IntPtr.Zero)
                {
                    heif_image_release(image);
                }
                if (handle != IntPtr.Zero)
                {
                    heif_image_handle_release(handle);
                }
                heif_context_free(context);
            }
        }

        /// <summary>
        /// Copies interleaved RGBA rows into a 32-bit ARGB bitmap (stored as BGRA).
        /// </summary>
        private static Bitmap ToBitmap(IntPtr plane, int stride, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                byte[] row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(new IntPtr(plane.ToInt64() + (long)y * stride), row, 0, row.Length);
                    for (int x = 0; x < row.Length; x += 4)
                    {
                        byte r = row[x];
                        row[x] = row[x + 2];
                        row[x + 2] = r;
                    }
                    Marshal.Copy(row, 0, new IntPtr(bits.Scan0.ToInt64() + (long)y * bits.Stride), row.Length);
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

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Photos {
    partial class PhotoThumbnailTask {
        private const string ThumbnailsV2Dir = "PhotoData/Thumbnails/V2";
        private const string ThumbnailConfigurationPath = "PhotoData/Thumbnails/thumbnailConfiguration";

        /// <summary>
        /// Writes the device's own thumbnail of the photo into the stream: from the thumbnail file
        /// (.ithmb) of the format closest to the resolution, where the photo's block sits at its
        /// thumbnail index; otherwise the JPEG the device keeps for it under
        /// PhotoData/Thumbnails/V2/(photo path)/(format).JPG, the format being the library's
        /// (thumbnailConfiguration). False when the device has neither, and for a photo that is not
        /// on the device yet.
        /// </summary>
        private bool LoadPhotoThumbWorker(Photo photo, Size resolution, Stream stream) {
            if ((photo.Attributes & MediaAttributes.IsNew) == MediaAttributes.IsNew) {
                return false;
            }
            AFCFileService fileSystem = FileService;
            StepCount = 2;

            ThumbFormat format = photoMgr.GetThumbFormat(resolution);
            IncStep();
            if (format != null && photo.ThumbnailIndex >= 0 && format.BlockImageLength > 0
                && LoadBlockThumb(fileSystem, format, photo.ThumbnailIndex, stream)) {
                IncStep();
                return true;
            }

            bool result = LoadV2Thumb(fileSystem, photo, stream);
            IncStep();
            return result;
        }

        /// <summary>
        /// Reads the photo's block of the format's thumbnail file (the file named by resolution,
        /// else the one named by format id), takes off the inset and border and writes the picture
        /// as a PNG.
        /// </summary>
        private bool LoadBlockThumb(AFCFileService fileSystem, ThumbFormat format, int index, Stream stream) {
            string path = format.GetResolutionPathExists(fileSystem) ? format.ResolutionPath : format.FormatPath;
            byte[] block = new byte[format.BlockImageLength];
            using (Stream file = fileSystem.OpenRead(path)) {
                long offset = (long)index * format.BlockLength;
                if (offset + block.Length > file.Length) {
                    return false;
                }
                file.Seek(offset, SeekOrigin.Begin);
                int read = 0;
                while (read < block.Length) {
                    int n = file.Read(block, read, block.Length - read);
                    if (n <= 0) {
                        return false;
                    }
                    read += n;
                }
            }

            using (Bitmap blockBmp = BlockBitmap(format, block))
            using (Bitmap thumb = CropBitmap(blockBmp, format.CropRect)) {
                thumb.Save(stream, ImageFormat.Png);
            }
            return true;
        }

        /// <summary>
        /// The block as a bitmap. RGB555 pixels (little-endian 16-bit, 0RRRRRGGGGGBBBBB) are widened
        /// to 32-bit here, since GDI+ (libgdiplus) can't lock a 16-bit bitmap; other formats are
        /// copied row by row.
        /// </summary>
        private static Bitmap BlockBitmap(ThumbFormat format, byte[] block) {
            bool rgb555 = format.PixelFormat == PixelFormat.Format16bppRgb555;
            PixelFormat pixelFormat = rgb555 ? PixelFormat.Format32bppArgb : format.PixelFormat;
            Bitmap bitmap = new Bitmap(format.BlockWidth, format.BlockHeight, pixelFormat);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, format.BlockWidth, format.BlockHeight), ImageLockMode.WriteOnly, pixelFormat);
            try {
                byte[] row = new byte[rgb555 ? format.BlockWidth * 4 : Math.Min(format.Stride, Math.Abs(bits.Stride))];
                for (int y = 0; y < format.BlockHeight; y++) {
                    if (rgb555) {
                        for (int x = 0; x < format.BlockWidth; x++) {
                            int pixel = block[y * format.Stride + x * 2] | (block[y * format.Stride + x * 2 + 1] << 8);
                            row[x * 4] = (byte)((pixel & 0x1F) << 3);
                            row[x * 4 + 1] = (byte)(((pixel >> 5) & 0x1F) << 3);
                            row[x * 4 + 2] = (byte)(((pixel >> 10) & 0x1F) << 3);
                            row[x * 4 + 3] = 0xFF;
                        }
                    } else {
                        Buffer.BlockCopy(block, y * format.Stride, row, 0, row.Length);
                    }
                    Marshal.Copy(row, 0, new IntPtr(bits.Scan0.ToInt64() + (long)y * bits.Stride), row.Length);
                }
            } finally {
                bitmap.UnlockBits(bits);
            }
            return bitmap;
        }

        /// <summary>
        /// Copies the device's JPEG thumbnail of the photo (the V2 thumbnail layout).
        /// </summary>
        private bool LoadV2Thumb(AFCFileService fileSystem, Photo photo, Stream stream) {
            if (string.IsNullOrEmpty(photo.Path)) {
                return false;
            }
            NSPropertyList config = fileSystem.ReadPlistFile(ThumbnailConfigurationPath);
            NSDictionary dict = config == null ? null : config.ContentDict;
            object value;
            if (dict == null || !dict.TryGetValue("PLThumbnailManagerThumbnailFormatKey", out value) || value == null) {
                return false;
            }
            string path = UnixPath.Combine(ThumbnailsV2Dir, photo.Path.TrimStart('/'), string.Format("{0}.JPG", Convert.ToInt32(value)));
            if (!fileSystem.FileExists(path)) {
                return false;
            }
            using (Stream file = fileSystem.OpenRead(path)) {
                return ExecuteTask(StreamHelper.CopyToAsync(file, stream, 65536));
            }
        }
    }
}

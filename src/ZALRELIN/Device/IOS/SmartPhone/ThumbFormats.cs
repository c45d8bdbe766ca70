/*
 * Describes the fixed thumbnail layouts of a device's /PhotoData/Thumbnails .ithmb files and turns
 * one stored block of 16-bit pixels into a BMP image. The static ThumbFormat instances are
 * registered in one dictionary keyed by id. GetWriteThumbFormats picks a list by product-type
 * prefix, and GetReadThumbFormats widens that list with the ids it finds as file names on the
 * device. The GetThumbFormat overloads pick one format by id or by nearest pixel area. The
 * ReadPhotoThumbData overloads then read a raw RGB555 block, wrap it in a Bitmap over unmanaged
 * memory, crop it through CropBitmap when needed, and write a BMP.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using MediaTagLib;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    /// <summary>
    /// iPhone ithmb文件缩略图头格式
    /// </summary>
    public static class ThumbFormats
    {
        /// <summary>
        /// Formats 4035, 4036 and 4037 set separateFile and give no height, width or stuffLength,
        /// so those values are whatever ThumbFormat supplies by default, and the area searches
        /// below use those defaults too.
        /// </summary>
        private static ThumbFormat _4035 = new ThumbFormat()            // iPhone5单独全屏图片 固定
        {
            id = 4035,
            pixelFormat = PixelFormat.Format16bppRgb555,
            separateFile = true
        };

        private static ThumbFormat _4036 = new ThumbFormat()            // iPhone4S 固定
        {
            id = 4036,
            pixelFormat = PixelFormat.Format16bppRgb555,
            separateFile = true
        };

        private static ThumbFormat _4037 = new ThumbFormat()            // iPad3 固定
        {
            id = 4037,
            pixelFormat = PixelFormat.Format16bppRgb555,
            separateFile = true
        };

        /// <summary>
        /// Unlike the Zoom formats, 3041 and 3141 use Adjust sizing with a black border colour and
        /// an inset. 3141 doubles each of 3041's numbers: size 75 to 150, inset 4 to 8, border 1 to
        /// 2.
        /// </summary>
        private static ThumbFormat _3041 = new ThumbFormat()            // iPhone4s 固定
        {
            id = 3041,
            height = 75,
            width = 75,
            borderColor = Color.Black,
            inset = new Padding(0, 0, 4, 4),
            border = new Padding(0, 0, 1, 0),
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Adjust,
            stuffLength = 28
        };

        private static ThumbFormat _3141 = new ThumbFormat()            // iPad3 固定
        {
            id = 3141,
            height = 150,
            width = 150,
            borderColor = Color.Black,
            inset = new Padding(0, 0, 8, 8),
            border = new Padding(0, 0, 2, 0),
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Adjust,
            stuffLength = 28
        };

        /// <summary>
        /// Every Zoom format here shares RGB555 pixels and a stuffLength of 28, and they differ
        /// only in square size and, for some, a border.
        /// </summary>
        private static ThumbFormat _4040 = new ThumbFormat()            // iPhone5 -固定
        {
            id = 4040,
            height = 166,
            width = 166,
            border = new Padding(0, 0, 2, 0),
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        private static ThumbFormat _4031 = new ThumbFormat()            // iPhone5 - 固定
        {
            id = 4031,
            height = 120,
            width = 120,
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        private static ThumbFormat _4032 = new ThumbFormat()            // iPhone5 - 固定
        {
            id = 4032,
            height = 32,
            width = 32,
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        private static ThumbFormat _4131 = new ThumbFormat()            // iPhone5
        {
            id = 4131,
            height = 240,
            width = 240,
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        private static ThumbFormat _4132 = new ThumbFormat()            // iPhone5 - 固定
        {
            id = 4132,
            height = 64,
            width = 64,
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        private static ThumbFormat _4140 = new ThumbFormat()            // iPad3 - 固定
        {
            id = 4140,
            height = 332,
            width = 332,
            border = new Padding(0, 0, 4, 0),
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        /// <summary>
        /// 3301 and 3303 carry the same numbers (22x22 with a border of 2) and differ only in id.
        /// </summary>
        private static ThumbFormat _3301 = new ThumbFormat()            // 隐藏 固定
        {
            id = 3301,
            height = 22,
            width = 22,
            border = new Padding(0, 0, 2, 0),
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        private static ThumbFormat _3303 = new ThumbFormat()            // 收藏 固定
        {
            id = 3303,
            height = 22,
            width = 22,
            border = new Padding(0, 0, 2, 0),
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        private static ThumbFormat _3305 = new ThumbFormat()            // 固定
        {
            id = 3305,
            height = 32,
            width = 32,
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        private static ThumbFormat _3309 = new ThumbFormat()            // iPhone4s - iPhone5 - 固定
        {
            id = 3309,
            height = 64,
            width = 64,
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        private static ThumbFormat _3311 = new ThumbFormat()            // 固定
        {
            id = 3311,
            height = 78,
            width = 78,
            border = new Padding(0, 0, 2, 0),
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        private static ThumbFormat _3315 = new ThumbFormat()            // iPhone4s - iPhone5 - 固定
        {
            id = 3315,
            height = 128,
            width = 128,
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        private static ThumbFormat _3319 = new ThumbFormat()            // iPhone4s - iPhone5 - 固定
        {
            id = 3319,
            height = 157,
            width = 157,
            border = new Padding(0, 0, 3, 0),
            pixelFormat = PixelFormat.Format16bppRgb555,
            sizeMode = ThumbSizeMode.Zoom,
            stuffLength = 28
        };

        /// <summary>
        /// iPhone支持的缩略图格式
        /// </summary>
        private static Dictionary<int, ThumbFormat> _supportedThumbFormats = new Dictionary<int, ThumbFormat>()
        {
            { _4035.id, _4035 },
            { _3041.id, _3041 },
            { _3141.id, _3141 },
            { _4040.id, _4040 },
            { _4031.id, _4031 },
            { _4032.id, _4032 },
            { _4037.id, _4037 },
            { _4140.id, _4140 },
            { _4131.id, _4131 },
            { _4132.id, _4132 },
            { _4036.id, _4036 },
            { _3301.id, _3301 },
            { _3303.id, _3303 },
            { _3305.id, _3305 },
            { _3309.id, _3309 },
            { _3311.id, _3311 },
            { _3315.id, _3315 },
            { _3319.id, _3319 }
        };

        /// <summary>
        /// 获取缩略图读取格式
        /// </summary>
        /// <param name="productType"></param>
        /// <param name="osVersion"></param>
        /// <returns></returns>
        public static ThumbFormat[] GetReadThumbFormats(string productType, Version osVersion, IFileSystem fileSystem)
        {
            // Keying by id lists a format once even when it is both a write format and found on
            // the device; write formats go in first and are kept.
            Dictionary<int, ThumbFormat> thumbFormats = new Dictionary<int, ThumbFormat>();
            // 加入写入的格式
            ThumbFormat[] writeThumbFormats = ThumbFormats.GetWriteThumbFormats(productType, osVersion);
            foreach (ThumbFormat thumbFormat in writeThumbFormats)
            {
                thumbFormats[thumbFormat.id] = thumbFormat;
            }

            // 加入设备缩略图的格式
            string[] thumbPaths = fileSystem.GetFiles("/PhotoData/Thumbnails/");
            // A file adds a format only when its name without extension parses as an integer that
            // is a registered id. For example, "3309.ithmb" adds _3309, while a file named by an
            // unregistered number adds nothing.
            foreach (var thumbPath in thumbPaths)
            {
                try
                {
                    string thumbName = System.IO.Path.GetFileNameWithoutExtension(thumbPath);
                    // int.Parse throws on non-numeric names, such as the "WxH" form that
                    // GetFormatFilePathByFormatName builds, or on out-of-range numbers. The catch
                    // below logs this at Trace level and goes on to the next file, so one bad name
                    // never stops the scan.
                    int id = int.Parse(thumbName);
                    // Ids already taken from the write list are skipped rather than looked up
                    // again.
                    if (!thumbFormats.ContainsKey(id))
                    {
                        ThumbFormat thumbFormat;
                        // An integer name that is not a registered id is ignored, so layouts
                        // absent from the dictionary are never returned.
                        if (_supportedThumbFormats.TryGetValue(id, out thumbFormat))
                        {
                            thumbFormats[id] = thumbFormat;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format("Anlysis File ThumbFormat Exception:{0}", ex.Message), LogerLevel.Trace);
                }
            }

            // Each distinct id appears once. The order is the dictionary's enumeration order,
            // which Dictionary does not promise to match insertion order.
            ThumbFormat[] arr = new ThumbFormat[thumbFormats.Count];
            thumbFormats.Values.CopyTo(arr, 0);
            return arr;
        }

        /// <summary>
        /// 获取缩略图同步格式
        /// </summary>
        /// <param name="productType"></param>
        /// <param name="osVersion"></param>
        /// <returns></returns>
        public static ThumbFormat[] GetWriteThumbFormats(string productType, Version osVersion)
        {
            // The product type is tested by prefix from top to bottom, so the first matching
            // branch wins; a null productType throws at the first StartsWith.
            List<ThumbFormat> thumbFormats = new List<ThumbFormat>();
            if (productType.StartsWith("iPhone2"))
            {
                thumbFormats.Add(_4036);
                thumbFormats.Add(_3041);
                thumbFormats.Add(_4040);
                thumbFormats.Add(_4031);
                thumbFormats.Add(_4032);
            }
            else if (productType.StartsWith("iPad2"))
            {
                thumbFormats.Add(_4035);
                thumbFormats.Add(_3041);
                thumbFormats.Add(_4040);
                thumbFormats.Add(_4031);
                thumbFormats.Add(_4032);
            }
            else if (productType.StartsWith("iPad3"))
            {
                // The iPad3 and iPad4 prefixes get identical lists of six formats.
                thumbFormats.Add(_4037);
                thumbFormats.Add(_3141);
                thumbFormats.Add(_4140);
                thumbFormats.Add(_4031);
                thumbFormats.Add(_4131);
                thumbFormats.Add(_4132);
            }
            else if (productType.StartsWith("iPad4"))
            {
                thumbFormats.Add(_4037);
                thumbFormats.Add(_3141);
                thumbFormats.Add(_4140);
                thumbFormats.Add(_4031);
                thumbFormats.Add(_4131);
                thumbFormats.Add(_4132);
            }
            else if (productType.StartsWith("iPhone5"))
            {
                thumbFormats.Add(_4035);
                thumbFormats.Add(_3141);
                thumbFormats.Add(_4031);
                thumbFormats.Add(_4131);
            }
            else
            {
                // Any product type that matches no prefix gets the same four formats as the
                // iPhone5 branch.
                thumbFormats.Add(_4035);
                thumbFormats.Add(_3141);
                thumbFormats.Add(_4031);
                thumbFormats.Add(_4131);
            }

            // The array is new on each call, but its elements are the shared static instances, so
            // changing a returned format's fields changes it for every caller.
            return thumbFormats.ToArray();
        }

        /// <summary>
        /// 获取匹配的缩略图格式
        /// </summary>
        /// <param name="height"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static ThumbFormat GetThumbFormat(int height, int width)
        {
            // Picks the registered format whose height*width is nearest the requested area,
            // ignoring inset and aspect. For a 75x75 request the area 5625 equals 3041's 75*75,
            // giving offset 0, which ends the loop when 3041 is reached.
            int minOffset = int.MaxValue;
            int sizeOfSrc = width * height;
            ThumbFormat retThumbFormat = null;

            if (_supportedThumbFormats == null) { return null; }

            foreach (var item in _supportedThumbFormats)
            {
                ThumbFormat thumbFormat = item.Value;
                int curOffset = Math.Abs(thumbFormat.height * thumbFormat.width - sizeOfSrc);
                if (0 == curOffset)
                {
                    retThumbFormat = thumbFormat;
                    break;
                }
                else if (curOffset < minOffset)
                {
                    retThumbFormat = thumbFormat;
                    minOffset = curOffset;
                }
            }

            return retThumbFormat;
        }

        /// <summary>
        /// 文件位置
        /// </summary>
        /// <param name="thumbFormat"></param>
        /// <returns></returns>
        private static string GetFormatFilePathByFormatName(ThumbFormat thumbFormat)
        {

            // The size-based file name uses width plus inset.Vertical and height plus
            // inset.Horizontal, the same sums the list-based GetThumbFormat uses for its area, so
            // file lookup and area matching use the same dimensions.
            return string.Format(@"/PhotoData/Thumbnails/{0}x{1}.ithmb", thumbFormat.width + thumbFormat.inset.Vertical, thumbFormat.height + thumbFormat.inset.Horizontal);
        }

        private static string GetFormatFilePathByFormatId(ThumbFormat thumbFormat)
        {
            // Gives the id-based name, for example "/PhotoData/Thumbnails/4031.ithmb" for _4031;
            // GetReadThumbFormats discovers formats by parsing this file-name form.
            return string.Format(@"/PhotoData/Thumbnails/{0}.ithmb", thumbFormat.id);
        }

        /// <summary>
        /// 获取支持的thumbFormat
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ThumbFormat GetThumbFormat(int id)
        {
            ThumbFormat thumbFormat = null;
            // TryGetValue leaves thumbFormat null when the id is not registered, so null is the
            // not-supported result; the bool is not used.
            bool isSupport = _supportedThumbFormats.TryGetValue(id, out thumbFormat);
            return thumbFormat;
        }

        /// <summary>
        /// 获取读取格式
        /// </summary>
        /// <param name="height"></param>
        /// <param name="width"></param>
        /// <param name="thumbFormats"></param>
        /// <param name="fileSystem"></param>
        /// <returns></returns>
        public static ThumbFormat GetThumbFormat(int height, int width, System.Collections.IList thumbFormats, IFileSystem fileSystem)
        {
            // Works like the area search above, but over a caller's list, with each format's
            // dimensions widened by its inset. It considers only formats whose file exists under
            // either name, so if only "3309.ithmb" exists among the listed formats, 3309 is
            // returned whatever size is asked.
            int minOffset = int.MaxValue;
            int sizeOfSrc = width * height;
            ThumbFormat retThumbFormat = null;

            if (thumbFormats == null) { return null; }

            foreach (var item in thumbFormats)
            {
                // Every list item must be a ThumbFormat; anything else makes this cast throw
                // InvalidCastException.
                ThumbFormat thumbFormat = (ThumbFormat)item;
                int curOffset = Math.Abs((thumbFormat.width + thumbFormat.inset.Vertical) * (thumbFormat.height + thumbFormat.inset.Horizontal) - sizeOfSrc);

                string thumbFormat1 = GetFormatFilePathByFormatName(thumbFormat);
                string thumbFormat2 = GetFormatFilePathByFormatId(thumbFormat);

                // Both names are checked for each candidate, so a call makes up to two file-system
                // queries per format. A format with neither file is skipped and cannot be
                // returned, even on an exact area match.
                if (!fileSystem.FileExists(thumbFormat1) && !fileSystem.FileExists(thumbFormat2)) { continue; }

                if (0 == curOffset)
                {
                    retThumbFormat = thumbFormat;
                    break;
                }
                else if (curOffset < minOffset)
                {
                    retThumbFormat = thumbFormat;
                    minOffset = curOffset;
                }
            }

            // Null when the list is null or none of its formats has a file on the device.
            return retThumbFormat;
        }

        /// <summary>
        /// 非异步开启照片
        /// </summary>
        /// <param name="destStream"></param>
        /// <returns></returns>
        public static unsafe bool ReadPhotoThumbData(PhotoInfo5 photo, Stream destStream, int height, int width, ThumbFormat thumbFormat, IFileSystem fileSystem, IProgress progress)
        {
            // Null input reports Failed through progress and returns false. progress must be
            // non-null, since every exit path calls it.
            if (photo == null || thumbFormat == null)
            {
                progress.FireComplete();
                progress.SyncResult = SyncResult.Failed; return false;
            }



            // 复合名称比对
            string pt1 = GetFormatFilePathByFormatName(thumbFormat);
            // 以ID名称比对
            string pt2 = GetFormatFilePathByFormatId(thumbFormat);

            // The size-based name is preferred and the id-based name is the fallback; if neither
            // exists the read fails before anything is opened.
            string pt = pt1;
            if (!fileSystem.FileExists(pt1))
            {
                pt = pt2;
                if (!fileSystem.FileExists(pt2))
                {
                    progress.FireComplete();
                    progress.SyncResult = SyncResult.Failed; return false;
                }
            }

            // 读取偏移
            using (Stream srcStream = fileSystem.Open(pt, OpenMode.ReadOnly, (long)thumbFormat.BlockLength * photo.thumbnailindex, thumbFormat.BlockLength))
            {
                // The stream opened above covers one BlockLength-sized slot starting at
                // BlockLength * photo.thumbnailindex. That product is computed as long, so large
                // indexes do not overflow int; thumbnailindex 3 starts three blocks into the file.
                // An unreadable stream fails the read.
                if (!srcStream.CanRead)
                {
                    progress.SyncResult = SyncResult.Failed;
                    progress.FireComplete(); return false;
                }

                // A true result from progress.Async stops the read: FireComplete is raised and
                // false is returned, but SyncResult is not set on this path. The same check
                // repeats after later steps with 50 and 60.
                if (progress.Async(10))
                {
                    progress.FireComplete();
                    return false;
                }

                // Each RGB555 pixel takes 2 bytes, so a block needs BlockWidth * 2 * BlockHeight
                // bytes; a 120x120 block needs 28800. Long arithmetic keeps the product from
                // overflowing. Lengths over int.MaxValue are refused because the buffer below is
                // allocated with an int size.
                long requiredLength = (long)thumbFormat.BlockWidth * 2 * thumbFormat.BlockHeight;
                if (thumbFormat.BlockWidth <= 0 || thumbFormat.BlockHeight <= 0 || srcStream.Length < requiredLength || srcStream.Length > int.MaxValue)
                {
                    progress.SyncResult = SyncResult.Failed;
                    progress.FireComplete(); return false;
                }

                // 分配缓冲区数据
                System.IntPtr pixelData = Marshal.AllocCoTaskMem((int)srcStream.Length);
                // The buffer holds the whole opened slice, which may be longer than the pixel
                // area. The Bitmap reads only the first BlockWidth*2*BlockHeight bytes of it.
                byte* pPixelData = (byte*)pixelData.ToPointer();
                // The finally frees the unmanaged buffer on every exit, including the early
                // returns after progress.Async, and only after the Bitmap that points into it has
                // been disposed.
                try
                {
                using (UnmanagedMemoryStream tempStream = new UnmanagedMemoryStream(pPixelData, srcStream.Length, srcStream.Length, FileAccess.ReadWrite))
                {
                    if (progress.Async(50))
                    {
                        progress.FireComplete();
                        return false;
                    }

                    byte[] bytes = new byte[srcStream.Length];
                    int readCount = 0;
                    int n;
                    // Read may return fewer bytes than asked, so the loop repeats until the array
                    // is full or Read returns 0. If the stream ends early, the bytes it never
                    // reached stay zero.
                    while (readCount < bytes.Length && (n = srcStream.Read(bytes, readCount, bytes.Length - readCount)) > 0)
                    {
                        readCount += n;
                    }
                    // Copies the managed array into the unmanaged buffer, because the Bitmap
                    // constructor below takes a pointer to pixel memory rather than an array.
                    tempStream.Write(bytes, 0, bytes.Length);

                    Rectangle img = new Rectangle(0, 0, thumbFormat.BlockWidth, thumbFormat.BlockHeight);
                    // This Bitmap constructor uses the memory at pixelData in place, with a stride
                    // of BlockWidth*2 bytes per row, so the buffer must stay allocated until bmp
                    // is disposed.
                    using (Bitmap bmp = new Bitmap(img.Width, img.Height, img.Width * 2, PixelFormat.Format16bppRgb555, pixelData))
                    {
                        if (progress.Async(60))
                        {
                            progress.FireComplete();
                            return false;
                        }

                        // Crops only when CropRect differs in size from the block; otherwise the
                        // full block is saved unchanged. Both paths write a BMP to destStream.
                        Rectangle rect = thumbFormat.CropRect;
                        if (thumbFormat.BlockWidth != rect.Width || thumbFormat.BlockHeight != rect.Height)
                        {
                            using (Bitmap cropBmp = CropBitmap(bmp, new Rectangle(rect.Left, rect.Top, rect.Width, rect.Height)))
                            {
                                cropBmp.Save(destStream, ImageFormat.Bmp);
                            }
                        }
                        else
                        {
                            bmp.Save(destStream, ImageFormat.Bmp);
                        }

                        // This check follows the save, so a true result still returns false even
                        // though destStream already holds the image.
                        if (progress.Async(60))
                        {
                            progress.FireComplete();
                            return false;
                        }
                    }
                }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(pixelData);
                }
            }


            // Success is recorded before FireComplete is raised.
            progress.SyncResult = SyncResult.Success;
            progress.FireComplete();
            return true;
        }

        /// <summary>
        /// 读取ithmb照片图片
        /// </summary>
        /// <returns></returns>
        public static unsafe bool ReadPhotoThumbData(Stream srcStream, Stream destStream, ThumbNode thumbNode, ThumbFormat thumbFormat, bool crop)
        {
            // Takes an already open stream and a ThumbNode giving offset and size, and reports no
            // progress. It returns false without touching either stream for null inputs or for a
            // node size outside the range checked below.
            if (srcStream == null || thumbFormat == null) { return false; }
            long requiredLength = (long)thumbFormat.BlockWidth * 2 * thumbFormat.BlockHeight;
            long nodeSize = (long)thumbNode.size;
            // The node must hold at least the block's pixels (BlockWidth * 2 * BlockHeight bytes),
            // and its size must fit an int for the allocation.
            if (thumbFormat.BlockWidth <= 0 || thumbFormat.BlockHeight <= 0 || nodeSize < requiredLength || nodeSize > int.MaxValue) { return false; }
            // 读取偏移
            long l = srcStream.Seek(thumbNode.offset, SeekOrigin.Begin);

            // 分配缓冲区数据
            System.IntPtr pixelData = Marshal.AllocCoTaskMem((int)thumbNode.size);
            // The seek above places srcStream at the node before reading, so srcStream must
            // support seeking; the returned position is not used.
            byte* pPixelData = (byte*)pixelData.ToPointer();
            try
            {
            using (UnmanagedMemoryStream tempStream = new UnmanagedMemoryStream(pPixelData, thumbNode.size, thumbNode.size, FileAccess.ReadWrite))
            {
                byte[] bytes = new byte[thumbNode.size];
                int readCount = 0;
                int n;
                // Uses the same partial-read loop as the other overload, so a short stream leaves
                // the tail of the buffer zero-filled.
                while (readCount < bytes.Length && (n = srcStream.Read(bytes, readCount, bytes.Length - readCount)) > 0)
                {
                    readCount += n;
                }
                tempStream.Write(bytes, 0, bytes.Length);

                Rectangle img = new Rectangle(0, 0, thumbFormat.BlockWidth, thumbFormat.BlockHeight);
                using (Bitmap bmp = new Bitmap(img.Width, img.Height, img.Width * 2, PixelFormat.Format16bppRgb555, pixelData))
                {
                    // With crop false the full block is saved, including any area CropRect would
                    // trim.
                    if (crop)
                    {
                        Rectangle rect = thumbFormat.CropRect;
                        if (thumbFormat.BlockWidth != rect.Width || thumbFormat.BlockHeight != rect.Height)
                        {
                            using (Bitmap cropBmp = CropBitmap(bmp, new Rectangle(rect.Left, rect.Top, rect.Width, rect.Height)))
                            {
                                cropBmp.Save(destStream, ImageFormat.Bmp);
                            }
                        }
                        else
                        {
                            bmp.Save(destStream, ImageFormat.Bmp);
                        }
                    }
                    else
                    {
                        bmp.Save(destStream, ImageFormat.Bmp);
                    }
                }
            }
            }
            finally
            {
                // Freed only after bmp, which reads this memory directly, has been disposed.
                Marshal.FreeCoTaskMem(pixelData);
            }
            // True means a BMP was written; a short read is not reported.
            return true;
        }

        /// <summary>
        /// 截取图片
        /// </summary>
        /// <param name="src"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        private static Bitmap CropBitmap(Bitmap src, Rectangle rect)
        {

            // LockBits exposes only rect of src. The temporary view Bitmap describes that region
            // with the source stride, so each row steps over a full source row.
            BitmapData srcData = src.LockBits(rect, ImageLockMode.ReadOnly, src.PixelFormat);
            Bitmap dst;
            using (Bitmap view = new Bitmap(rect.Width, rect.Height, srcData.Stride, srcData.PixelFormat, srcData.Scan0))
            {
                // Clone copies the pixels into a new Bitmap with its own memory. This must happen
                // before UnlockBits below, because view points into src's locked memory. The
                // caller owns the returned Bitmap and must dispose it.
                dst = view.Clone(new Rectangle(0, 0, rect.Width, rect.Height), srcData.PixelFormat);
            }
            src.UnlockBits(srcData);

            return dst;
        }
    }
}

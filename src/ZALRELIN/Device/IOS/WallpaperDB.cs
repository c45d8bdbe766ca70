using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Photos;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's wallpapers in its backup folder (DefaultIOSBackupFolder/UDID): the SpringBoard
    /// preferences (com.apple.springboard.plist of HomeDomain, the "database" whose presence and
    /// size are reported) and, for each screen, the picture files of HomeDomain
    /// Library/SpringBoard: [Original]HomeBackground.cpbitmap, HomeBackgroundThumbnail.jpg and the
    /// same for LockBackground. Files are found by their backup file id (in a two-letter
    /// sub-folder from iOS 10).
    /// A .cpbitmap is the raw picture: rows of 32-bit pixels in B, G, R, A byte order, each row
    /// padded to a multiple of 8 pixels, followed by a trailer of five little-endian ints, the
    /// first two being width and height. For reading, the pictures are turned into PNG files in
    /// the device's temporary folder (LocalTempPath/UDID/UserDatabases/SpringBoard). Changes are
    /// kept until Commit, which writes the picture files for the restore that follows.
    /// </summary>
    internal class WallpaperDB : IWallpaperDB, IDisposable
    {
        private const string Domain = "HomeDomain";
        private const string PreferencesPath = "Library/Preferences/com.apple.springboard.plist";
        private const string SpringBoardPath = "Library/SpringBoard/";
        private const int TrailerLength = 20;
        private const int RowAlignPixels = 8;

        private static readonly WallpaperType[] types = { WallpaperType.Home, WallpaperType.Lock };

        private readonly string backupDir;
        private readonly Version osVersion;
        private readonly Size screenSize;
        private readonly bool writable;
        /// <summary>
        /// The changes not yet written: the local image of each changed screen, null for a screen
        /// whose wallpaper is removed.
        /// </summary>
        private readonly Dictionary<WallpaperType, string> changes = new Dictionary<WallpaperType, string>();

        /// <summary>
        /// Opens the wallpapers of the backup folder for reading.
        /// </summary>
        public WallpaperDB(string backupDir, Version osVersion)
            : this(backupDir, osVersion, Size.Empty, false)
        {
        }

        /// <summary>
        /// Opens the wallpapers of the backup folder; new pictures are fitted to the screen size
        /// (their own size when it is empty).
        /// </summary>
        public WallpaperDB(string backupDir, Version osVersion, Size screenSize, bool writable)
        {
            this.backupDir = backupDir;
            this.osVersion = osVersion;
            this.screenSize = screenSize;
            this.writable = writable;
        }

        /// <summary>
        /// True when the backup folder holds the SpringBoard preferences.
        /// </summary>
        public bool Exists
        {
            get
            {
                FileInfo file = new FileInfo(GetFilePath(PreferencesPath));
                return file.Exists && file.Length > 0;
            }
        }

        /// <summary>Size in bytes of the SpringBoard preferences; 0 when there are none.</summary>
        public long GetDBSize()
        {
            FileInfo file = new FileInfo(GetFilePath(PreferencesPath));
            return file.Exists ? file.Length : 0L;
        }

        /// <summary>
        /// One record for each screen that has a wallpaper (home first, then lock); its picture is
        /// written as a PNG file. A picture that can't be read is left out.
        /// </summary>
        public IEnumerable<BaseWallpaperRecord> GetItems()
        {
            List<BaseWallpaperRecord> records = new List<BaseWallpaperRecord>();
            string imageDir = ImageDirectory;
            foreach (WallpaperType type in types)
            {
                string bitmapPath = GetFilePath(SpringBoardPath + BaseName(type) + ".cpbitmap");
                if (!File.Exists(bitmapPath))
                {
                    continue;
                }
                try
                {
                    using (Bitmap bitmap = ReadBitmap(File.ReadAllBytes(bitmapPath)))
                    {
                        if (bitmap == null)
                        {
                            Loger.WriteLine("Wallpaper bitmap not readable: " + bitmapPath, LogLevel.Warning);
                            continue;
                        }
                        Directory.CreateDirectory(imageDir);
                        BaseWallpaperRecord record = new BaseWallpaperRecord();
                        record.type = type;
                        record.fileName = BaseName(type) + ".png";
                        record.path = Path.Combine(imageDir, record.fileName);
                        bitmap.Save(record.path, ImageFormat.Png);
                        record.size = new FileInfo(record.path).Length;
                        records.Add(record);
                    }
                }
                catch (Exception ex)
                {
                    Loger.Write("Read wallpaper " + bitmapPath, ex);
                }
            }
            return records;
        }

        public int UpdateItem(BaseWallpaper item)
        {
            CheckWritable();
            switch (item.ItemState)
            {
                case DataItemState.Added:
                case DataItemState.Modified:
                    if (string.IsNullOrEmpty(item.Path) || !File.Exists(item.Path))
                    {
                        return 0;
                    }
                    changes[item.Type] = item.Path;
                    return 1;
                case DataItemState.Deleted:
                    changes[item.Type] = null;
                    return 1;
                default:
                    return 0;
            }
        }

        public int ClearAll()
        {
            CheckWritable();
            int count = 0;
            foreach (WallpaperType type in types)
            {
                if (File.Exists(GetFilePath(SpringBoardPath + BaseName(type) + ".cpbitmap")))
                {
                    ++count;
                }
                changes[type] = null;
            }
            return count;
        }

        /// <summary>
        /// Writes the changes: for a new picture the screen bitmap, the original the device
        /// re-crops from (the same fitted picture) and a JPEG thumbnail of a quarter of the
        /// screen; for a removed wallpaper its files are deleted. Nothing when nothing changed.
        /// </summary>
        public void Commit()
        {
            if (changes.Count == 0)
            {
                return;
            }
            CheckWritable();
            foreach (KeyValuePair<WallpaperType, string> change in changes)
            {
                string name = BaseName(change.Key);
                string bitmapPath = GetFilePath(SpringBoardPath + name + ".cpbitmap");
                string originalPath = GetFilePath(SpringBoardPath + "Original" + name + ".cpbitmap");
                string thumbnailPath = GetFilePath(SpringBoardPath + name + "Thumbnail.jpg");
                if (change.Value == null)
                {
                    DeleteFile(bitmapPath);
                    DeleteFile(originalPath);
                    DeleteFile(thumbnailPath);
                    continue;
                }

                int[] trailer = ReadTrailerTail(change.Key);
                using (Image source = Image.FromFile(change.Value))
                {
                    Size size = screenSize.IsEmpty ? source.Size : screenSize;
                    using (Bitmap fitted = Fit(source, size))
                    {
                        byte[] data = WriteBitmap(fitted, trailer);
                        Directory.CreateDirectory(Path.GetDirectoryName(bitmapPath));
                        File.WriteAllBytes(bitmapPath, data);
                        Directory.CreateDirectory(Path.GetDirectoryName(originalPath));
                        File.WriteAllBytes(originalPath, data);

                        Size thumbSize = new Size(Math.Max(1, size.Width / 4), Math.Max(1, size.Height / 4));
                        using (Bitmap thumbnail = Fit(fitted, thumbSize))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(thumbnailPath));
                            thumbnail.Save(thumbnailPath, ImageFormat.Jpeg);
                        }
                    }
                }
            }
            changes.Clear();
        }

        /// <summary>
        /// Drops the changes not committed.
        /// </summary>
        public void Dispose()
        {
            changes.Clear();
        }

        private void CheckWritable()
        {
            if (!writable)
            {
                throw new InvalidOperationException("The wallpapers are open for reading.");
            }
        }

        private static string BaseName(WallpaperType type)
        {
            return type == WallpaperType.Home ? "HomeBackground" : "LockBackground";
        }

        /// <summary>
        /// Where the backup holds the HomeDomain file of the relative path.
        /// </summary>
        private string GetFilePath(string relativePath)
        {
            string fileId = BackupService.GetBackupFileId(Domain, relativePath);
            if (osVersion != null && osVersion.Major >= 10)
            {
                fileId = Path.Combine(fileId.Substring(0, 2), fileId);
            }
            return Path.Combine(backupDir, fileId);
        }

        /// <summary>
        /// The device's temporary folder of SpringBoard pictures; the backup folder is named by
        /// the device's UDID.
        /// </summary>
        private string ImageDirectory
        {
            get
            {
                string udid = Path.GetFileName(backupDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                return Path.Combine(Path.Combine(Path.Combine(IOSConfig.LocalTempPath, udid), "UserDatabases"), "SpringBoard");
            }
        }

        /// <summary>
        /// The three trailer values after width and height, taken from the device's own bitmap of
        /// the screen (or of the other screen), so a written bitmap carries what the device wrote;
        /// zeros when the device has none.
        /// </summary>
        private int[] ReadTrailerTail(WallpaperType type)
        {
            List<string> candidates = new List<string>();
            candidates.Add(GetFilePath(SpringBoardPath + BaseName(type) + ".cpbitmap"));
            foreach (WallpaperType other in types)
            {
                if (other != type)
                {
                    candidates.Add(GetFilePath(SpringBoardPath + BaseName(other) + ".cpbitmap"));
                }
            }
            foreach (string path in candidates)
            {
                FileInfo file = new FileInfo(path);
                if (file.Exists && file.Length >= TrailerLength)
                {
                    byte[] trailer = new byte[TrailerLength];
                    using (FileStream stream = file.OpenRead())
                    {
                        stream.Seek(-TrailerLength, SeekOrigin.End);
                        if (stream.Read(trailer, 0, TrailerLength) == TrailerLength)
                        {
                            return new int[] { ReadInt32(trailer, 8), ReadInt32(trailer, 12), ReadInt32(trailer, 16) };
                        }
                    }
                }
            }
            return new int[3];
        }

        private static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The picture scaled to cover the size, centred, the overflow cut.
        /// </summary>
        private static Bitmap Fit(Image source, Size size)
        {
            Bitmap result = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            Rectangle target = System.Drawing.ImageUtils.ImageRectangleFromSizeMode(StretchSizeMode.cropToFit, new Rectangle(Point.Empty, size), source.Size);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.Clear(Color.Black);
                g.DrawImage(source, target);
            }
            return result;
        }

        /// <summary>
        /// The picture of a .cpbitmap; null when the data are too short or give no size. The row
        /// length is taken from the data length, so any row padding reads right.
        /// </summary>
        internal static Bitmap ReadBitmap(byte[] data)
        {
            if (data.Length < TrailerLength)
            {
                return null;
            }
            int width = ReadInt32(data, data.Length - TrailerLength);
            int height = ReadInt32(data, data.Length - TrailerLength + 4);
            if (width <= 0 || height <= 0)
            {
                return null;
            }
            int stride = (data.Length - TrailerLength) / height;
            if (stride < width * 4)
            {
                return null;
            }
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(data, y * stride, new IntPtr(bits.Scan0.ToInt64() + (long)y * bits.Stride), width * 4);
                }
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            return bitmap;
        }

        /// <summary>
        /// The .cpbitmap of the picture, rows padded to 8 pixels, with the given three values
        /// after width and height in the trailer.
        /// </summary>
        internal static byte[] WriteBitmap(Bitmap bitmap, int[] trailerTail)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            int stride = (width + RowAlignPixels - 1) / RowAlignPixels * RowAlignPixels * 4;
            byte[] data = new byte[stride * height + TrailerLength];
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(new IntPtr(bits.Scan0.ToInt64() + (long)y * bits.Stride), data, y * stride, width * 4);
                }
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            int offset = stride * height;
            WriteInt32(data, offset, width);
            WriteInt32(data, offset + 4, height);
            for (int i = 0; i < 3; i++)
            {
                WriteInt32(data, offset + 8 + i * 4, trailerTail[i]);
            }
            return data;
        }

        private static int ReadInt32(byte[] data, int offset)
        {
            return data[offset] | (data[offset + 1] << 8) | (data[offset + 2] << 16) | (data[offset + 3] << 24);
        }

        private static void WriteInt32(byte[] data, int offset, int value)
        {
            data[offset] = (byte)value;
            data[offset + 1] = (byte)(value >> 8);
            data[offset + 2] = (byte)(value >> 16);
            data[offset + 3] = (byte)(value >> 24);
        }
    }
}

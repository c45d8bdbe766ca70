/*
 * Describes fixed thumbnail layouts and picks the ones a target uses. A ThumbInformation holds one
 * layout's content size, margin, padding, pixel format, crop type and header size, derives paths,
 * outer size and byte counts from them, and caches whether its files exist on a WEB target.
 * ThumbInfos keeps the presets in static fields and thumbsByKey, picks a set by model prefix, adds
 * preset keys found as file names on a target, and finds presets by key or nearest area.
 * GetThumbInfos with a target and FindNearest return clones; the model-only GetThumbInfos and Find
 * return the shared presets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace A
{
    using System.Drawing.Imaging;
    using System.IO;

    /// <summary>
    /// Exif形式的缩略图相关信息
    /// </summary>
    internal class ThumbInformation
    {
        public int Key;
        public int ThumbWidth;
        public int ThumbHeight;
        public BLF Margin;
        public BLF Padding;
        /// <summary>
        /// 背景颜色
        /// </summary>
        public System.Drawing.Color BackColor;
        /// <summary>
        /// 裁剪类型
        /// </summary>
        public TLF CropType;
        /// <summary>
        /// pixelformat
        /// </summary>
        public PixelFormat Format;
        public bool Flag;
        public int HeaderSize;

        /// <summary>
        /// Existence cache used by HasThumbFile and HasVideoThumbFile.
        /// </summary>
        private bool thumbChecked;
        private bool videoChecked;
        private bool thumbExists;

        private bool videoExists;

        public ThumbInformation()
        {
        }
        public bool HasThumbFile(WEB target)
        {
            if (!thumbChecked || !thumbExists)
            {
                string _path = ThumbPath;
                WEB.VEB ie = target.EB(_path);
                thumbExists = (null != ie) && (ie.I > 0);
                thumbChecked = true;
            }
            return thumbExists;
        }
        public bool HasVideoThumbFile(WEB target)
        {
            if (!videoChecked || !videoExists)
            {
                var ie = target.EB(VideoThumbPath);
                videoExists = (null != ie) && (ie.I > 0);
                videoChecked = true;
            }
            return videoExists;
        }
        /// <summary>
        /// 相对指定目录的缩略图存储路径
        /// </summary>
        public string ThumbPath { get { return string.Format(XNF.I(123117), ThumbWidth + Margin.EB, ThumbHeight + Margin.DB); } }
        /// <summary>
        /// 相对指定目录的视频缩略图存储路径
        /// </summary>
        public string VideoThumbPath { get { return string.Format(XNF.I(123188), Key); } }
        /// <summary>
        /// 缩略图的实际宽
        /// </summary>
        public int Width { get { return ThumbWidth + Margin.DB + Padding.DB; } }
        /// <summary>
        /// 缩略图的实际高
        /// </summary>
        public int Height { get { return ThumbHeight + Margin.EB + Padding.EB; } }
        /// <summary>
        /// 缩略图行间字节数
        /// </summary>
        public int Stride { get { return Width * BitsPerPixel(Format) / 8; } }
        /// <summary>
        /// 缩略图字节数
        /// </summary>
        public int ByteCount { get { return Width * Height * BitsPerPixel(Format) / 8; } }
        /// <summary>
        /// 缩略图原始字节数
        /// </summary>
        public int RawByteCount { get { return ThumbHeight * ThumbWidth * BitsPerPixel(Format) / 8; } }
        /// <summary>
        /// 数据相对文件的偏移
        /// </summary>
        public int DataOffset { get { return ByteCount + HeaderSize; } }
        /// <summary>
        /// Places the content inside the outer Width x Height area: x is offset by the AB parts of
        /// margin and padding, y by their CB parts, and the size is the bare ThumbWidth x
        /// ThumbHeight.
        /// </summary>
        public Rectangle ContentRect
        {
            get
            {
                return new Rectangle(Margin.AB + Padding.AB, //x
                                     Margin.CB + Padding.CB, //y
                                     ThumbWidth,            //width
                                     ThumbHeight);           //height
            }
        }

        /// <summary>
        /// 对象的新副本
        /// </summary>
        /// <returns></returns>
        public ThumbInformation Clone()
        {
            // Shallow copy: the existence-cache flags come along, so a clone of a layout already
            // found on a target keeps answering true without asking.
            return (ThumbInformation)MemberwiseClone();
        }
        /// <summary>
        /// 每像素位数
        /// </summary>
        /// <param name="pf"></param>
        /// <returns></returns>
        private int BitsPerPixel(System.Drawing.Imaging.PixelFormat pf)
        {
            // Matches exact PixelFormat values; flag-only and unknown values give 0, which makes
            // Stride and every byte count 0. The properties multiply before dividing by 8: a
            // 120x120 area at 16 bpp with no margin or padding gives Stride 240, ByteCount 28800
            // and DataOffset 28800 + 28 = 28828.
            switch (pf)
            {
                case PixelFormat.Extended:
                case PixelFormat.Undefined:
                    return 0;
                case PixelFormat.Max:
                case PixelFormat.Indexed:
                case PixelFormat.Gdi:
                case PixelFormat.PAlpha:
                    return 0;
                case PixelFormat.Format1bppIndexed:
                    return 1;
                case PixelFormat.Format4bppIndexed:
                    return 4;
                case PixelFormat.Format8bppIndexed:
                    return 8;
                case PixelFormat.Format16bppArgb1555:
                case PixelFormat.Format16bppRgb555:
                case PixelFormat.Format16bppRgb565:
                case PixelFormat.Format16bppGrayScale:
                    return 16;
                case PixelFormat.Format24bppRgb:
                    return 24;
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Alpha:
                case PixelFormat.Canonical:
                    return 32;
                case PixelFormat.Format48bppRgb:
                    return 48;
                case PixelFormat.Format64bppArgb:
                case PixelFormat.Format64bppPArgb:
                    return 64;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// 静态对象，获取2D缩略图的信息
    /// </summary>
    static class ThumbInfos
    {
        /// <summary>
        /// The three presets with Flag set have no size, so their area is 0 and their outer size
        /// comes from margin and padding alone. The others are square with a 28-byte header; only
        /// 3041 and 3141 crop and set a margin, the rest fit.
        /// </summary>
        private static ThumbInformation Thumb4035 = new ThumbInformation
        {
            Key = 4035,
            Format = PixelFormat.Format16bppRgb555,
            Flag = true,
        },
         Thumb4036 = new ThumbInformation
         {
             Key = 4036,
             Format = PixelFormat.Format16bppRgb555,
             Flag = true,
         },
         Thumb4037 = new ThumbInformation
         {
             Key = 4037,
             Format = PixelFormat.Format16bppRgb555,
             Flag = true,
         },
         Thumb3041 = new ThumbInformation
         {
             Key = 3041,
             ThumbHeight = 75,
             ThumbWidth = 75,
             BackColor = Color.Black,
             Margin = new BLF(0, 0, 4, 4),
             Padding = new BLF(0, 0, 1, 0),
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Crop,
             HeaderSize = 28,
         },
         Thumb3141 = new ThumbInformation
         {
             Key = 3141,
             ThumbHeight = 150,
             ThumbWidth = 150,
             BackColor = Color.Black,
             Margin = new BLF(0, 0, 8, 8),
             Padding = new BLF(0, 0, 2, 0),
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Crop,
             HeaderSize = 28,
         },
         Thumb4040 = new ThumbInformation
         {
             Key = 4040,
             ThumbHeight = 166,
             ThumbWidth = 166,
             Padding = new BLF(0, 0, 2, 0),
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         },
         Thumb4031 = new ThumbInformation
         {
             Key = 4031,
             ThumbHeight = 120,
             ThumbWidth = 120,
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         },
         Thumb4032 = new ThumbInformation
         {
             Key = 4032,
             ThumbHeight = 32,
             ThumbWidth = 32,
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         },
         Thumb4131 = new ThumbInformation
         {
             Key = 4131,
             ThumbHeight = 240,
             ThumbWidth = 240,
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         },
         Thumb4132 = new ThumbInformation
         {
             Key = 4132,
             ThumbHeight = 64,
             ThumbWidth = 64,
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         },
         Thumb4140 = new ThumbInformation
         {
             Key = 4140,
             ThumbHeight = 332,
             ThumbWidth = 332,
             Padding = new BLF(0, 0, 4, 0),
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         },
         Thumb3301 = new ThumbInformation
         {
             Key = 3301,
             ThumbHeight = 22,
             ThumbWidth = 22,
             Padding = new BLF(0, 0, 2, 0),
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         },
         Thumb3303 = new ThumbInformation
         {
             Key = 3303,
             ThumbHeight = 22,
             ThumbWidth = 22,
             Padding = new BLF(0, 0, 2, 0),
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         },
         Thumb3305 = new ThumbInformation
         {
             Key = 3305,
             ThumbHeight = 32,
             ThumbWidth = 32,
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         },
         Thumb3309 = new ThumbInformation
         {
             Key = 3309,
             ThumbHeight = 64,
             ThumbWidth = 64,
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         },
         Thumb3311 = new ThumbInformation
         {
             Key = 3311,
             ThumbHeight = 78,
             ThumbWidth = 78,
             Padding = new BLF(0, 0, 2, 0),
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         },
         Thumb3315 = new ThumbInformation
         {
             Key = 3315,
             ThumbHeight = 128,
             ThumbWidth = 128,
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         },
         Thumb3319 = new ThumbInformation
         {
             Key = 3319,
             ThumbHeight = 157,
             ThumbWidth = 157,
             Padding = new BLF(0, 0, 3, 0),
             Format = PixelFormat.Format16bppRgb555,
             CropType = TLF.Fit,
             HeaderSize = 28,
         };

        /// <summary>
        /// Holds every preset declared above under its Key; a repeated key would make static
        /// initialization throw, so a new preset needs a fresh number. The file scan and the
        /// nearest-area search both read this table.
        /// </summary>
        static Dictionary<int, ThumbInformation> thumbsByKey = new Dictionary<int, ThumbInformation>()
            {
                { Thumb4035.Key, Thumb4035 },
                { Thumb3041.Key, Thumb3041 }, //75x75
                { Thumb3141.Key, Thumb3141 }, //150x150
                { Thumb4040.Key, Thumb4040 }, //166x166
                { Thumb4031.Key, Thumb4031 }, //120x120
                { Thumb4032.Key, Thumb4032 },
                { Thumb4037.Key, Thumb4037 },
                { Thumb4140.Key, Thumb4140 },
                { Thumb4131.Key, Thumb4131 },
                { Thumb4132.Key, Thumb4132 },
                { Thumb4036.Key, Thumb4036 },
                { Thumb3301.Key, Thumb3301 },
                { Thumb3303.Key, Thumb3303 },
                { Thumb3305.Key, Thumb3305 },
                { Thumb3309.Key, Thumb3309 },
                { Thumb3311.Key, Thumb3311 },
                { Thumb3315.Key, Thumb3315 },
                { Thumb3319.Key, Thumb3319 },
            };

        /// <summary>
        /// 获取内置及目标目录中存在的缩略图信息
        /// </summary>
        /// <param name="path"></param>
        /// <param name="ver"></param>
        /// <param name="ctt"></param>
        /// <returns></returns>
        public static ThumbInformation[] GetThumbInfos(string path, Version ver, WEB ctt)
        {
            // Starts from the model's built-in set, with path passed on as the model, then adds
            // further presets whose key appears as a file name on ctt. Keying by Key lets the scan
            // skip presets already included.
            Dictionary<int, ThumbInformation> thumbs = new Dictionary<int, ThumbInformation>();
            ThumbInformation[] builtInThumbInfos = GetThumbInfos(path, ver);
            //方便后面的检查
            foreach (var t in builtInThumbInfos)
                thumbs[t.Key] = t;

            // A file qualifies when its name without extension parses as an integer that is a
            // preset key. Example: built-ins 4035, 3141, 4031, 4131 and files "3319.x", "4031.x",
            // "abc.x", "9999.x" add only 3319. A failure on one name is logged at Info level and
            // the scan goes on.
            string[] files = ctt.EB(XNF.I(123251));
            for (int i = 0; i < files.Length; ++i)
            {
                string f = files[i];
                try
                {
                    string thmFileName = Path.GetFileNameWithoutExtension(f);
                    int thmFileNoExt;
                    if (int.TryParse(thmFileName, out thmFileNoExt))
                    {
                        if (!thumbs.ContainsKey(thmFileNoExt))
                        {
                            ThumbInformation ti = null;
                            if (thumbsByKey.TryGetValue(thmFileNoExt, out ti))
                                thumbs[thmFileNoExt] = ti;
                        }
                    }
                }
                catch (Exception e)
                {
                    OUK.I(string.Format(XNF.I(123296), e.Message), NUK.Info);
                }
            }
            // Each returned entry is a clone, so callers may change it without touching the
            // presets; order follows the dictionary's enumeration, not the model list.
            ThumbInformation[] ret = new ThumbInformation[thumbs.Count];
            int j = 0;
            foreach (var tinfo in thumbs.Values)
            {
                ret[j] = tinfo.Clone();
                ++j;
            }
            return ret;
        }
        /// <summary>
        /// 根据型号获取内置的缩略图信息
        /// </summary>
        /// <param name="model"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static ThumbInformation[] GetThumbInfos(string model, Version version)
        {
            // The first matching prefix wins, and the lists hold the shared preset objects, so a
            // caller that edits one changes it for all later callers. A null model throws on
            // StartsWith. The last prefix branch and the fallback yield the same four presets.
            List<ThumbInformation> rt = new List<ThumbInformation>();

            if (model.StartsWith(XNF.I(123373)))
            {
                rt.Add(Thumb4036);
                rt.Add(Thumb3041); //75x75
                rt.Add(Thumb4040); //166x166
                rt.Add(Thumb4031);
                rt.Add(Thumb4032);
            }
            else if (model.StartsWith(XNF.I(123388)))
            {
                rt.Add(Thumb4035);
                rt.Add(Thumb3041); //75x75
                rt.Add(Thumb4040); //166x166
                rt.Add(Thumb4031);
                rt.Add(Thumb4032);
            }
            else if (model.StartsWith(XNF.I(123399)) ||
                     model.StartsWith(XNF.I(123410)))
            {
                rt.Add(Thumb4037);
                rt.Add(Thumb3141); //150x150
                rt.Add(Thumb4140); //332x332
                rt.Add(Thumb4031);
                rt.Add(Thumb4131); //240x240
                rt.Add(Thumb4132); //64x64
            }
            else if (model.StartsWith(XNF.I(123421)))
            {
                rt.Add(Thumb4035);
                rt.Add(Thumb3141); //150x150
                rt.Add(Thumb4031);
                rt.Add(Thumb4131);
            }
            else
            {
                rt.Add(Thumb4035);
                rt.Add(Thumb3141); //150x150
                rt.Add(Thumb4031);
                rt.Add(Thumb4131);
            }

            return rt.ToArray();
        }
        /// <summary>
        /// 获取与指定尺寸最接近的缩略图信息
        /// </summary>
        /// <param name="size"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static ThumbInformation FindNearest(int size, int count)
        {
            // Targets the area count * size and returns a clone of the preset whose ThumbWidth *
            // ThumbHeight is closest. An exact match stops the search; on a tie the first met in
            // dictionary order stays, as only a strictly smaller difference replaces it. Example:
            // 5000 picks 75x75 (off by 625) over 64x64 (904) and 78x78 (1084).
            int diff = int.MaxValue;

            int wanted = count * size;
            ThumbInformation ret = null;
            if (null == thumbsByKey)
                return null;
            foreach (var objI in thumbsByKey)
            {
                var _v = objI.Value.Clone();
                int _diff = Math.Abs(_v.ThumbHeight * _v.ThumbWidth - wanted);
                //better ret
                if (_diff == 0) { ret = _v; break; }
                if (_diff < diff)
                {
                    ret = _v;
                    diff = _diff;
                }
            }
            return ret;
        }
        public static ThumbInformation Find(int key)
        {
            // Returns the shared preset itself, not a clone, or null for an unknown key.
            ThumbInformation ret = null;
            bool rets = thumbsByKey.TryGetValue(key, out ret);
            return ret;
        }
    }
}

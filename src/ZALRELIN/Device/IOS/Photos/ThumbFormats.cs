/*
 * Keeps a fixed catalog of photo thumbnail formats keyed by numeric id and chooses which of them
 * to read from or write to an iOS device. The static constructor builds each format once and
 * registers it in the thumbFormats dictionary. GetDefaultThumbFormats picks a list by product-type
 * prefix. GetReadThumbFormats starts from that list, adds catalog formats whose id names a file
 * under /PhotoData/Thumbnails/, and returns clones. GetWriteThumbFormats prefers the image
 * specifications the device reports over a session and otherwise falls back on OS version and the
 * defaults; the two GetThumbFormat overloads look a format up by id or by nearest pixel area.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;
using ZALRELIN.Device.Base.Photos;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Photos
{
    static class ThumbFormats
    {
        /// <summary>
        /// These are shared single instances. GetDefaultThumbFormats, GetWriteThumbFormats and
        /// GetThumbFormat hand them out directly, so a caller that changes one changes it for every
        /// later caller; only GetReadThumbFormats returns clones.
        /// </summary>
        static ThumbFormat format4035;
        static ThumbFormat format4036;
        static ThumbFormat format4037;
        static ThumbFormat format3041;//75*75
        static ThumbFormat format3141;//150*150
        static ThumbFormat format4040;
        static ThumbFormat format4031;//120*120
        static ThumbFormat format4032;//32*32
        static ThumbFormat format4131;
        static ThumbFormat format4132;//64*64
        static ThumbFormat format4140;
        static ThumbFormat format3301;//22*22
        static ThumbFormat format3303;//22*22
        static ThumbFormat format3305;//32*32
        static ThumbFormat format3309;//64*64
        static ThumbFormat format3311;//78*78
        static ThumbFormat format3315;//128*128
        static ThumbFormat format3319;//157*157

        /// <summary>
        /// Holds all eighteen formats above, indexed by id. GetReadThumbFormats uses it to
        /// recognise file names, and both GetThumbFormat overloads search it.
        /// </summary>
        static Dictionary<int, ThumbFormat> thumbFormats;

        static ThumbFormats()
        {
            // 4035, 4036 and 4037 set no height or width, so their area counts as 0, and they are
            // the only entries built here with separateFile set.
            format4035 = new ThumbFormat() { id = 4035, PixelFormat = PixelFormat.Format16bppRgb555, separateFile = true };
            format4036 = new ThumbFormat() { id = 4036, PixelFormat = PixelFormat.Format16bppRgb555, separateFile = true };
            format4037 = new ThumbFormat() { id = 4037, PixelFormat = PixelFormat.Format16bppRgb555, separateFile = true };
            // 3041 and 3141 are the only cropToFit entries, and 3141 doubles the size, inset and
            // border of 3041 (150 vs 75, inset 8 vs 4, border 2 vs 1).
            format3041 = new ThumbFormat() { id = 3041, height = 75, width = 75, borderColor = Color.Black, inset = new Padding(0, 0, 4, 4), border = new Padding(0, 0, 1, 0), PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.cropToFit, stuffLength = 28};
            format3141 = new ThumbFormat() { id = 3141, height = 150, width = 150, borderColor = Color.Black, inset = new Padding(0, 0, 8, 8), border = new Padding(0, 0, 2, 0), PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.cropToFit, stuffLength = 28  };
            format4040 = new ThumbFormat() { id = 4040, height = 166, width = 166, border = new Padding(0, 0, 2, 0), PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};
            format4031 = new ThumbFormat() { id = 4031, height = 120, width = 120, PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};
            format4032 = new ThumbFormat() { id = 4032, height = 32, width = 32, PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};
            format4131 = new ThumbFormat() { id = 4131, height = 240, width = 240, PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};
            format4132 = new ThumbFormat() { id = 4132, height = 64, width = 64, PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};
            format4140 = new ThumbFormat() { id = 4140, height = 332, width = 332, border = new Padding(0, 0, 4, 0), PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};
            format3301 = new ThumbFormat() { id = 3301, height = 22, width = 22, border = new Padding(0, 0, 2, 0), PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};
            format3303 = new ThumbFormat() { id = 3303, height = 22, width = 22, border = new Padding(0, 0, 2, 0), PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};
            format3305 = new ThumbFormat() { id = 3305, height = 32, width = 32, PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};
            format3309 = new ThumbFormat() { id = 3309, height = 64, width = 64, PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};
            format3311 = new ThumbFormat() { id = 3311, height = 78, width = 78, border = new Padding(0, 0, 2, 0), PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};
            format3315 = new ThumbFormat() { id = 3315, height = 128, width = 128, PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};
            format3319 = new ThumbFormat() { id = 3319, height = 157, width = 157, border = new Padding(0, 0, 3, 0), PixelFormat = PixelFormat.Format16bppRgb555, sizeMode = StretchSizeMode.stretchToFit, stuffLength = 28};

            // Keys come from each format's id, so a repeated id would silently replace the earlier
            // entry.
            thumbFormats = new Dictionary<int, ThumbFormat>();

            thumbFormats[format4035.id] = format4035;
            thumbFormats[format3041.id] = format3041;
            thumbFormats[format3141.id] = format3141;
            thumbFormats[format4040.id] = format4040;
            thumbFormats[format4031.id] = format4031;
            thumbFormats[format4032.id] = format4032;
            thumbFormats[format4037.id] = format4037;
            thumbFormats[format4140.id] = format4140;
            thumbFormats[format4131.id] = format4131;
            thumbFormats[format4132.id] = format4132;
            thumbFormats[format4036.id] = format4036;
            thumbFormats[format3301.id] = format3301;
            thumbFormats[format3303.id] = format3303;
            thumbFormats[format3305.id] = format3305;
            thumbFormats[format3309.id] = format3309;
            thumbFormats[format3311.id] = format3311;
            thumbFormats[format3315.id] = format3315;
            thumbFormats[format3319.id] = format3319;
        }

        /// <summary>
        /// Returns the defaults plus any catalog format whose thumbnail file exists on the device.
        /// For example, with defaults 4035, 3141, 4031 and 4131 and a file whose name without
        /// extension is 3311, "3311" parses, is not yet present and is in the catalog, so 3311 is
        /// added. A name such as 9999, or one that does not parse as an integer, is ignored.
        /// </summary>
        public static ICollection<ThumbFormat> GetReadThumbFormats(string productType, Version osVersion, AFCFileService fileSystem)
        {
            // This local dictionary hides the static field of the same name, which is why the
            // catalog lookup below is written as ThumbFormats.thumbFormats.
            Dictionary<int, ThumbFormat> thumbFormats = new Dictionary<int, ThumbFormat>();

            foreach (ThumbFormat thumbFormat in GetDefaultThumbFormats(productType, osVersion))
            {
                thumbFormats[thumbFormat.id] = thumbFormat;
            }


            // The try covers one file at a time; an exception from GetFiles itself is not caught
            // here.
            foreach (string extractFile in fileSystem.GetFiles(@"/PhotoData/Thumbnails/"))
            {
                try
                {
                    int id;
                    ThumbFormat tf;
                    if (Int32.TryParse(UnixPath.GetFileNameWithoutExtension(extractFile), out id)
                        && !thumbFormats.ContainsKey(id)
                        && ThumbFormats.thumbFormats.TryGetValue(id, out tf)
                        )
                    {
                        thumbFormats[id] = tf;
                    }
                }
                catch(Exception e)
                {
                    // A failing entry is logged as a warning and skipped, and the loop goes on
                    // with the next file.
                    Loger.WriteLine(string.Format("Analysis File ThumbFormat Exception:{0}", e.Message), LogLevel.Warning);
                }
            }

            // Clones are returned so the caller can alter them without touching the shared
            // catalog. Their order follows dictionary enumeration, which .NET does not specify.
            List<ThumbFormat> readThumbFormats = new List<ThumbFormat>(thumbFormats.Count);
            foreach(var thumbFormat in thumbFormats.Values)
            {
                readThumbFormats.Add(thumbFormat.Clone());
            }

            return readThumbFormats;
        }

        /// <summary>
        /// Chooses a fixed list by the start of productType; for example, "iPad3,4" takes the
        /// six-format branch. The iPhone5 branch and any unmatched type get the same four formats,
        /// and a null productType throws.
        /// </summary>
        public static ICollection<ThumbFormat> GetDefaultThumbFormats(string productType, System.Version osVersion)
        {
            List<ThumbFormat> thumbFormat = new List<ThumbFormat>();
            if (productType.StartsWith(@"iPhone2"))
            {
                thumbFormat.Add(format4036);
                thumbFormat.Add(format3041);
                thumbFormat.Add(format4040);
                thumbFormat.Add(format4031);
                thumbFormat.Add(format4032);
            }
            else if (productType.StartsWith(@"iPad2"))
            {
                thumbFormat.Add(format4035);
                thumbFormat.Add(format3041);
                thumbFormat.Add(format4040);
                thumbFormat.Add(format4031);
                thumbFormat.Add(format4032);
            }
            else if (productType.StartsWith(@"iPad3") || productType.StartsWith(@"iPad4"))
            {
                thumbFormat.Add(format4037);
                thumbFormat.Add(format3141);
                thumbFormat.Add(format4140);
                thumbFormat.Add(format4031);
                thumbFormat.Add(format4131);
                thumbFormat.Add(format4132);
            }
            else if (productType.StartsWith(@"iPhone5"))
            {
                thumbFormat.Add(format4035);
                thumbFormat.Add(format3141);
                thumbFormat.Add(format4031);
                thumbFormat.Add(format4131);
            }
            else//iPhone4 ...
            {
                thumbFormat.Add(format4035);
                thumbFormat.Add(format3141);
                thumbFormat.Add(format4031);
                thumbFormat.Add(format4131);
            }
            return thumbFormat;
        }

        /// <summary>
        /// Reads the device's com.apple.mobile.iTunes values. If they hold an ImageSpecifications
        /// array, each dictionary entry becomes a format through ThumbFormat.From and only those
        /// with separateFile are kept, so the result can be empty even when the array exists;
        /// non-dictionary entries are skipped. Without the array, iOS 7 or later gets just
        /// format4035 and older versions get GetDefaultThumbFormats.
        /// </summary>
        public static ICollection<ThumbFormat> GetWriteThumbFormats(AMDevice device)
        {
            NSDictionary dict;
            // The session is disposed right after the query, and the returned dictionary is used
            // after it closes.
            using (ZALRELIN.Device.IOS.Protocols.Session session = device.NewSession)
            {
                dict = session.GetDictValue(@"com.apple.mobile.iTunes");
            }

            NSArray nsThumbFormats = dict.TryGetValue(@"ImageSpecifications", (NSArray)null);
            if (nsThumbFormats != null)
            {
                List<ThumbFormat> thumbFormats = new List<ThumbFormat>();
                foreach (object format in (ArrayList)nsThumbFormats)
                {
                    ZALRELIN.Serialization.NSDictionary formatDict = (format as ZALRELIN.Serialization.NSDictionary);
                    if (formatDict != null)
                    {
                        ThumbFormat thumbFormat = ThumbFormat.From(formatDict);
                        if (thumbFormat.separateFile)
                        { 
                            thumbFormats.Add(thumbFormat);
                        }
                    }
                }
                return thumbFormats;
            }

            string productType = device.Info.ProductType;
            System.Version osVersion = device.Info.ProductVersion;
            // Only the major number counts: 7.0 and 8.1 both take this branch, while 6.1 does not.
            if (osVersion.Major >= 7)
            {
                return new List<ThumbFormat>() { format4035 };
            }

            return GetDefaultThumbFormats(productType, osVersion);
        }

        /// <summary>
        /// Picks the catalog format whose height times width is closest to the requested area,
        /// stopping at the first exact match. On a tie the earlier entry stays, because only a
        /// strictly smaller difference replaces it. For example, 70x70 = 4900 is 725 from 75x75 and
        /// 804 from 64x64, so 3041 wins. Sizeless formats count as area 0, so 10x10 (100) is closer
        /// to them (100) than to 22x22 (384).
        /// </summary>
        public static ThumbFormat GetThumbFormat(int height, int width)
        {
            // Starting at int.MaxValue makes the first format examined the initial candidate.
            int cha = int.MaxValue;
            int area = width * height;
            ThumbFormat format = null;

            if (thumbFormats == null)
            {
                return null;
            }

            foreach (KeyValuePair<int, ThumbFormat> pair in thumbFormats)
            {
                ThumbFormat tmp = pair.Value;
                int tmparea = (int)Math.Abs(tmp.height * tmp.width - area);
                if (tmparea == 0)
                {
                    format = tmp;
                    break;
                }
                else if (tmparea < cha)
                {
                    format = tmp;
                    cha = tmparea;

                }
            }

            return format;
        }

        /// <summary>
        /// Returns the shared catalog instance, or null when the id is not registered.
        /// </summary>
        public static ThumbFormat GetThumbFormat(int id)
        {
            ThumbFormat format = null;
            thumbFormats.TryGetValue(id, out format);
            return format;
        }
    }
}

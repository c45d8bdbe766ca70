/*
 * Defines the index written after a thumbnail bundle's image blocks: one ThumbNode per block (id,
 * offset, size), then a fixed ThumbsInfoEx trailer, all big-endian. ThumbsInfo can also read this
 * back by finding the trailer at the end of a stream and walking the nodes from the offset it
 * stores. ThumbFormat describes one thumbnail format built from an NSDictionary. Upload code uses
 * its block geometry, byte lengths, crop rectangle and device paths to render and size each block.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Device.Base.Photos;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Photos {
    /// <summary>
    /// As a struct holding an array, copies share ThumbNodes but each has its own thumbEx. A
    /// default instance has no node array, so Size and Write need the nodeCount constructor.
    /// </summary>
    internal struct ThumbsInfo {
        public ThumbNode[] ThumbNodes;
        public ThumbsInfoEx thumbEx;

        /// <summary>
        /// nodeCount sets both the array length and the count written in the trailer; slots left
        /// unfilled are written as all-zero nodes.
        /// </summary>
        public ThumbsInfo(int nodeCount) {
            ThumbNodes = new ThumbNode[nodeCount];
            thumbEx = new ThumbsInfoEx(nodeCount);
        }

        public int FileSize {
            set { thumbEx.FileSize = value; }
        }

        public int Offset {
            set { thumbEx.SelfOffset = value; }
        }

        /// <summary>
        /// Nodes are written first, in array order, then the trailer. The caller keeps using
        /// destStream afterwards, reading its Position to measure what was written.
        /// </summary>
        public void Write(System.IO.Stream destStream) {
            using (BEBinaryWriter writer = new BEBinaryWriter(new ZALRELIN.Common.NoCloseStream(destStream))) {
                foreach (var item in ThumbNodes) {
                    item.Write(writer);
                }
                thumbEx.Write(writer);
            }
        }

        /// <summary>
        /// Reads the trailer from the last 52 bytes, then jumps to SelfOffset and reads 12-byte
        /// nodes while more than 52 bytes remain. The node count therefore comes from the gap, not
        /// the stored count. Example: SelfOffset 12500 in a 12576-byte stream yields two nodes. The
        /// stream must be seekable.
        /// </summary>
        public void Read(Stream stream) {
            using (BEBinaryReader reader = new BEBinaryReader(new ZALRELIN.Common.NoCloseStream(stream))) {
                int length = Marshal.SizeOf(typeof(ThumbsInfoEx));
                stream.Seek(-length, System.IO.SeekOrigin.End);
                thumbEx.Read(reader);
                stream.Seek(thumbEx.SelfOffset, System.IO.SeekOrigin.Begin);
                List<ThumbNode> nodeList = new List<ThumbNode>();
                while (stream.Length - stream.Position > length) {
                    ThumbNode node = new ThumbNode();
                    node.Read(reader);
                    nodeList.Add(node);
                }
                ThumbNodes = nodeList.ToArray();
            }
        }

        /// <summary>
        /// Byte size of Write's output: 12 per node plus 52 for the thirteen-int trailer. Two nodes
        /// give 76.
        /// </summary>
        public int Size {
            get {
                return Marshal.SizeOf(typeof(ThumbNode)) * ThumbNodes.Length + Marshal.SizeOf(typeof(ThumbsInfoEx));
            }
        }
    }

    /// <summary>
    /// Written as twelve bytes: format id, then block start offset, then block length.
    /// </summary>
    internal struct ThumbNode {
        public int id;
        public uint offset;
        public uint size;


        public void Write(BEBinaryWriter writer) {
            writer.Write(id);
            writer.Write(offset);
            writer.Write(size);
        }
        public void Read(BEBinaryReader reader) {
            id = reader.ReadInt32();
            offset = reader.ReadUInt32();
            size = reader.ReadUInt32();
        }
    }

    /// <summary>
    /// Thirteen 32-bit fields are read and written in declaration order. The private count holds
    /// the node count from construction, and the Unknown fields keep the constructor's constants
    /// unless Read replaces them.
    /// </summary>
    internal struct ThumbsInfoEx {
        public int Unknown_00_00000000;
        public int Unknown_01_00000020;// head len
        public int Unknown_03_00000000;

        private int count;

        public int Unknown_05_0000000c;
        public int SelfOffset;
        public int Unknown_06_00000000;
        public int Unknown_07_00000000;
        public int Unknown_08_00000000;
        public int Unknown_09_00000069;
        public int FileSize;
        public int Unknown_0a_00000002;
        public int Unknown_0b_696d7468;//head name

        /// <summary>
        /// SelfOffset and FileSize start at zero and are set through ThumbsInfo before Write.
        /// </summary>
        public ThumbsInfoEx(int Count) {
            Unknown_00_00000000 = 0x00000000;
            Unknown_01_00000020 = 0x00000020; // 32 
            Unknown_03_00000000 = 0x00000000;
            count = Count;
            Unknown_05_0000000c = 12;
            SelfOffset = 0;
            Unknown_06_00000000 = 0x00000000;
            Unknown_07_00000000 = 0x00000000;
            Unknown_08_00000000 = 0x00000000;
            Unknown_09_00000069 = 0x00000069; // 105 
            FileSize = 0;
            Unknown_0a_00000002 = 0x00000002; // 2 
            Unknown_0b_696d7468 = 0x696d7468;
        }

        public void Read(BEBinaryReader reader) {
            Unknown_00_00000000 = reader.ReadInt32();
            Unknown_01_00000020 = reader.ReadInt32();
            Unknown_03_00000000 = reader.ReadInt32();
            count = reader.ReadInt32();
            Unknown_05_0000000c = reader.ReadInt32();
            SelfOffset = reader.ReadInt32();
            Unknown_06_00000000 = reader.ReadInt32();
            Unknown_07_00000000 = reader.ReadInt32();
            Unknown_08_00000000 = reader.ReadInt32();
            Unknown_09_00000069 = reader.ReadInt32();
            FileSize = reader.ReadInt32();
            Unknown_0a_00000002 = reader.ReadInt32();
            Unknown_0b_696d7468 = reader.ReadInt32();
        }

        public void Write(BEBinaryWriter writer) {
            writer.Write(Unknown_00_00000000);
            writer.Write(Unknown_01_00000020);
            writer.Write(Unknown_03_00000000);
            writer.Write(count);
            writer.Write(Unknown_05_0000000c);
            writer.Write(SelfOffset);
            writer.Write(Unknown_06_00000000);
            writer.Write(Unknown_07_00000000);
            writer.Write(Unknown_08_00000000);
            writer.Write(Unknown_09_00000069);
            writer.Write(FileSize);
            writer.Write(Unknown_0a_00000002);
            writer.Write(Unknown_0b_696d7468);
        }
    }

    internal class ThumbFormat {
        public int id;
        public int width;
        public int height;
        public Padding inset;
        public Padding border;
        public Color borderColor;
        public StretchSizeMode sizeMode;
        public PixelFormat PixelFormat;
        public ImageFormat ImageFormat = ImageFormat.Bmp;
        public Color BackColor = Color.White;
        public bool separateFile;//分开文件
        public int stuffLength;
        /// <summary>
        /// Cache flags for the two path checks below.
        /// </summary>
        private bool resolutionchecked;
        private bool formatchecked;
        private bool resolutionExists;
        private bool formatExists;
        public int PreferredLarge;
        public int MaxLarge;

        /// <summary>
        /// Missing keys fall back to 0, false or an empty string. Colours are parsed as hexadecimal
        /// ARGB and left at their defaults when absent or invalid. Crop selects KeepAspectOutFill,
        /// otherwise KeepAspectInFill. The two recognised PixelFormat strings choose 16-bit 5-5-5
        /// BMP or 24-bit JPEG. Any other value leaves PixelFormat Undefined, which makes Stride and
        /// every length zero.
        /// </summary>
        public static ThumbFormat From(NSDictionary dict) {
            ThumbFormat fmt = new ThumbFormat();
            fmt.id = dict.TryGetValue("FormatId", 0);
            int argb;
            if (int.TryParse(dict.TryGetValue("BackColor", string.Empty), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out argb)) {
                fmt.BackColor = Color.FromArgb(argb);
            }
            if (int.TryParse(dict.TryGetValue("BorderColor", string.Empty), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out argb)) {
                fmt.borderColor = Color.FromArgb(argb);
            }
            fmt.width = dict.TryGetValue("RenderWidth", 0);
            fmt.height = dict.TryGetValue("RenderHeight", 0);
            fmt.PreferredLarge = dict.TryGetValue("PreferredLarge", 0);
            fmt.MaxLarge = dict.TryGetValue("MaxLarge", 0);
            if (dict.TryGetValue("Crop", false)) {
                fmt.sizeMode = StretchSizeMode.KeepAspectOutFill;
            } else {
                fmt.sizeMode = StretchSizeMode.KeepAspectInFill;
            }
            // BorderWidth applies the same width to all four sides.
            fmt.border = new Padding(dict.TryGetValue("BorderWidth", 0));
            fmt.inset = new Padding(dict.TryGetValue("LeftInset", 0), dict.TryGetValue("TopInset", 0), dict.TryGetValue("RightInset", 0), dict.TryGetValue("BottomInset", 0));
            switch (dict.TryGetValue("PixelFormat", string.Empty)) {
                case "4C353535":
                    fmt.PixelFormat = PixelFormat.Format16bppRgb555;
                    fmt.ImageFormat = ImageFormat.Bmp;
                    break;
                case "6A706567":
                    fmt.PixelFormat = PixelFormat.Format24bppRgb;
                    fmt.ImageFormat = ImageFormat.Jpeg;
                    break;
            }
            fmt.separateFile = dict.TryGetValue("SeparateFile", false);
            return fmt;
        }

        /// <summary>
        /// Only a positive answer is cached, so a missing or empty file is looked up again on every
        /// call.
        /// </summary>
        public bool GetResolutionPathExists(AFCFileService fileSystem) {
            if (!this.resolutionchecked || !this.resolutionExists) {
                string resolutionPath = this.ResolutionPath;
                AFCFileInfo fileInfo = fileSystem.GetFileInfo(resolutionPath);
                resolutionExists = fileInfo != null && fileInfo.Length > 0;
                resolutionchecked = true;
            }
            return this.resolutionExists;
        }

        /// <summary>
        /// Same caching as above, but this check also requires Exists to be true.
        /// </summary>
        public bool GetFormatPathExists(AFCFileService fileSystem) {
            if (!this.formatchecked || !this.formatExists) {
                AFCFileInfo afcFileInfo = fileSystem.GetFileInfo(this.FormatPath);
                formatExists = afcFileInfo != null && afcFileInfo.Exists && afcFileInfo.Length > 0;
                formatchecked = true;
            }
            return this.formatExists;
        }

        public string ResolutionPath {
            get {
                return string.Format("/PhotoData/Thumbnails/{0}x{1}.ithmb", width + inset.Vertical, height + inset.Horizontal);
            }
        }

        public string FormatPath {
            get {
                return string.Format("/PhotoData/Thumbnails/{0}.ithmb", id);
            }
        }
        /// <summary>
        /// Content plus insets plus borders. Example: width 120, insets 2 and 2, borders 1 and 1
        /// gives 126.
        /// </summary>
        public int BlockWidth {
            get { return width + inset.Horizontal + border.Horizontal; }
        }

        public int BlockHeight {
            get { return height + inset.Vertical + border.Vertical; }
        }

        /// <summary>
        /// Unpadded bytes per row, used as the stride for BMP blocks. Example: 126 pixels at 16
        /// bits gives 252.
        /// </summary>
        public int Stride {
            get { return BlockWidth * GetPixelFormatBitCount(PixelFormat) / 8; }
        }

        /// <summary>
        /// Example: a 126x126 block at 16 bits gives 31752 bytes.
        /// </summary>
        public int BlockImageLength {
            get { return BlockWidth * BlockHeight * GetPixelFormatBitCount(PixelFormat) / 8; }
        }

        public int ImageLength {
            get { return height * width * GetPixelFormatBitCount(PixelFormat) / 8; }
        }

        public int BlockLength {
            get { return BlockImageLength + stuffLength; }
        }

        public Rectangle CropRect {
            get { return GetCropRect(new Size(width, height)); }
        }

        /// <summary>
        /// The caller supplies the size; the position skips the left and top inset and border.
        /// </summary>
        public Rectangle GetCropRect(Size size) {
            return new Rectangle(
                inset.Left + border.Left,
                inset.Top + border.Top,
                size.Width,
                size.Height);
        }

        /// <summary>
        /// Each side grows to PreferredLarge when that is larger. Example: a 126x126 block with
        /// PreferredLarge 160 gives 160x160, and 0 keeps the block size.
        /// </summary>
        public Size PreferredSize {
            get {
                Size fixedSize = new Size(BlockWidth, BlockHeight);
                if (PreferredLarge > fixedSize.Width) {
                    fixedSize.Width = PreferredLarge;
                }
                if (PreferredLarge > fixedSize.Height) {
                    fixedSize.Height = PreferredLarge;
                }
                return fixedSize;
            }
        }

        /// <summary>
        /// Shallow copy that also carries over the cached path-check flags; the ImageFormat
        /// reference is shared.
        /// </summary>
        public ThumbFormat Clone() {
            return (ThumbFormat)this.MemberwiseClone();
        }

        /// <summary>
        /// Bits per pixel. Flag-only and unknown values give 0, which zeroes Stride and all derived
        /// lengths.
        /// </summary>
        int GetPixelFormatBitCount(PixelFormat pixelFormat) {
            switch (pixelFormat) {
                case PixelFormat.Alpha:
                case PixelFormat.Canonical: return 32;
                case PixelFormat.Undefined:
                case PixelFormat.Extended: return 0;
                case PixelFormat.Format16bppArgb1555:
                case PixelFormat.Format16bppGrayScale:
                case PixelFormat.Format16bppRgb555:
                case PixelFormat.Format16bppRgb565: return 16;
                case PixelFormat.Format1bppIndexed: return 1;
                case PixelFormat.Format24bppRgb: return 24;
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppRgb: return 32;
                case PixelFormat.Format48bppRgb: return 48;
                case PixelFormat.Format4bppIndexed: return 4;
                case PixelFormat.Format64bppArgb:
                case PixelFormat.Format64bppPArgb: return 64;
                case PixelFormat.Format8bppIndexed: return 8;
                case PixelFormat.Gdi:
                case PixelFormat.Indexed:
                case PixelFormat.Max:
                case PixelFormat.PAlpha: return 0;
                default: return 0;
            }
        }
    }
}

/*
 * Reads and writes a thumbnail index file: a table of 12-byte entries followed by a 52-byte
 * trailer, with every Int32 stored in the reverse byte order of the host. ThumbsInfo holds the
 * entry array and the trailer. Its ToByteArray writes the entries and then the trailer. Its Parse
 * finds the trailer by seeking back from the end of the stream, jumps to the trailer's SelfOffset,
 * and reads entries until only the trailer remains. ThumbNode and ThumbsInfoEx each pin themselves
 * to copy out raw bytes, and each uses ThumbsInfo.BytesToObject to rebuild itself from bytes.
 * DEBUG must stay defined because the stream Read calls sit inside Debug.Assert, which is compiled
 * only under DEBUG; without it no bytes are read.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 完整缩略图文件结构
    /// </summary>
    public struct ThumbsInfo
    {
        /// <summary>
        /// 构建缩略图文件
        /// </summary>
        /// <param name="nodeCount"></param>
        public ThumbsInfo(Int32 nodeCount)
        {
            // The entries start as zeroed 12-byte records, and the trailer records nodeCount.
            // Callers fill the entries and then set FileSize and Offset before serializing.
            this.ThumbNodes = new ThumbNode[nodeCount];
            // ThumbsInfoEx(nodeCount) fixes the trailer constants and leaves SelfOffset and
            // FileSize at 0 until the setters below overwrite them.
            this.thumbEx = new ThumbsInfoEx(nodeCount);
        }
        /// <summary>
        /// 结构体文件大小
        /// </summary>
        public Int32 FileSize
        {
            set
            {
                // ThumbsInfo is a struct, so this changes the trailer only in the variable the
                // setter is called on; calling it on a copy, such as an element returned from a
                // collection, leaves the original unchanged.
                this.thumbEx.FileSize = value;
            }
        }
        /// <summary>
        /// 记录信息偏移大小
        /// </summary>
        public Int32 Offset
        {
            set
            {
                // Parse seeks to this value to find the first entry, so it must equal the file
                // position where the entry table starts once ToByteArray's output is placed in the
                // file.
                this.thumbEx.SelfOffset = value;
            }
        }
        /// <summary>
        /// 缩略图信息索引
        /// </summary>
        public ThumbNode[] ThumbNodes;
        /// <summary>
        /// 缩略图信息
        /// </summary>
        public ThumbsInfoEx thumbEx;
        /// <summary>
        /// 转换为字节数组
        /// </summary>
        /// <returns></returns>
        public Byte[] ToByteArray()
        {
            // The output is the entries in array order followed by the trailer, which is 12 * n +
            // 52 bytes and matches Size.
            using (MemoryStream ms = new MemoryStream())
            {
                foreach (ThumbNode node in this.ThumbNodes)
                {
                    Byte[] b = node.ToByteArray();
                    ms.Write(b, 0, b.Length);
                }
                {
                    Byte[] b = this.thumbEx.ToByteArray();
                    ms.Write(b, 0, b.Length);
                }
                // GetBuffer returns the stream's whole internal buffer, which can be longer than
                // the data written, so only ms.Length bytes are copied out.
                Byte[] bmp = new Byte[ms.Length];
                Byte[] all = ms.GetBuffer();
                Array.Copy(all, 0, bmp, 0, bmp.Length);
                return bmp;
            }
        }
        /// <summary>
        /// 从数据文件中解析缩略图文件信息
        /// </summary>
        /// <param name="stream"></param>
        public void Parse(Stream stream)
        {
            // Marshal.SizeOf gives 52 here: thirteen Int32 fields with Pack = 1.
            Int32 headLen = Marshal.SizeOf(typeof(ThumbsInfoEx));
            Int64 n = stream.Seek(-headLen, SeekOrigin.End);

            // Reading the trailer first is required, because its SelfOffset says where the entry
            // table begins.
            this.thumbEx = ThumbsInfoEx.Parse(stream);

            stream.Seek(this.thumbEx.SelfOffset, SeekOrigin.Begin);
            List<ThumbNode> nodes = new List<ThumbNode>();
            // A SelfOffset that leaves a remainder not a multiple of 12 bytes would make the last
            // read run into the trailer.
            while (stream.Length - stream.Position > headLen)
            {
                ThumbNode node = new ThumbNode();
                node = ThumbNode.Parse(stream);
                nodes.Add(node);
            }
            this.ThumbNodes = nodes.ToArray();
        }
        /// <summary>
        /// 数据大小
        /// </summary>
        public Int32 Size
        {
            get
            {
                // For example, 3 entries give 3 * 12 + 52 = 88 bytes, the length ToByteArray
                // returns.
                return Marshal.SizeOf(typeof(ThumbNode)) * this.ThumbNodes.Length + Marshal.SizeOf(typeof(ThumbsInfoEx));
            }
        }
        /// <summary>  
        /// 将一个byte数组转换成一个结构  
        /// </summary>  
        /// <param name="bff">byte数组</param>  
        /// <param name="type">返回的结构类型</param>  
        /// <returns></returns>  
        public static Object BytesToObject(Byte[] bff, Type type)
        {
            Object obj = null;
            IntPtr bufferHandle = IntPtr.Zero;
            // Only the first objSize bytes of bff are used and any extra bytes are ignored; a
            // shorter array makes Marshal.Copy throw.
            Int32 objSize = Marshal.SizeOf(type);
            try
            {
                bufferHandle = Marshal.AllocHGlobal(objSize);
                Marshal.Copy(bff, 0, bufferHandle, objSize);
                // PtrToStructure fills readonly and private fields too, which is how the trailer's
                // constant fields and node_count receive file values.
                obj = Marshal.PtrToStructure(bufferHandle, type);
            }
            finally
            {
                if (bufferHandle != IntPtr.Zero)
                    Marshal.FreeHGlobal(bufferHandle);
            }
            return obj;
        }
        /// <summary>  
        /// 将一个object对象转换为byte数组  
        /// </summary>  
        /// <param name="value">object</param>  
        /// <returns></returns>  
        public static Byte[] ObjectToBytes(Object value)
        {
            IntPtr bufferHandle = IntPtr.Zero;
            Byte[] bff = null;
            // The buffer size comes from the runtime value's marshaled size, so the array is
            // exactly as long as the struct's unmanaged layout.
            Int32 objSize = Marshal.SizeOf(value);
            try
            {
                bufferHandle = Marshal.AllocHGlobal(objSize);
                Marshal.StructureToPtr(value, bufferHandle, true);
                bff = new Byte[objSize];
                Marshal.Copy(bufferHandle, bff, 0, objSize);
            }
            finally
            {
                // The unmanaged block is freed in finally, so it is released even when marshaling
                // throws.
                Marshal.FreeHGlobal(bufferHandle);
            }
            return bff;
        }
    }
    /// <summary>
    /// 缩略图信息索引
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct ThumbNode
    {
        /// <summary>
        /// 缩略图显示格式ID
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public Int32 id;
        /// <summary>
        /// 缩略图在文件中的偏移
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public Int32 offset;
        /// <summary>
        /// 缩略图图片数据大小
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public Int32 size;
        /// <summary>
        /// 转换为字节数组
        /// </summary>
        /// <returns></returns>
        public Byte[] ToByteArray()
        {
            Byte[] bff = new Byte[Marshal.SizeOf(typeof(ThumbNode))];
            // Pinning a boxed copy of this struct gives a fixed address from which its sequential,
            // packed bytes can be copied.
            GCHandle handle = GCHandle.Alloc(this, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(handle.AddrOfPinnedObject(), bff, 0, bff.Length);
                // Reverses each 4-byte group so every Int32 is written in the opposite byte order
                // to the host's. For example, 12 held as 0C 00 00 00 becomes 00 00 00 0C.
                for (int i = 0; i < bff.Length / 4; i++)
                {
                    Int32 index = i * 4;
                    Byte t = bff[index];
                    bff[index] = bff[index + 3];
                    bff[index + 3] = t;
                    t = bff[index + 1];
                    bff[index + 1] = bff[index + 2];
                    bff[index + 2] = t;
                }
                return bff;
            }
            finally
            {
                // The pin is released in finally, even if copying fails.
                handle.Free();
            }
        }
        /// <summary>
        /// 从数据文件中解析缩略图索引信息
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static ThumbNode Parse(Stream stream)
        {
            Byte[] ds = new Byte[Marshal.SizeOf(typeof(ThumbNode))];
            // The assert checks that a full 12-byte entry was read. The Read call itself runs only
            // because DEBUG is defined.
            Debug.Assert(stream.Read(ds, 0, Marshal.SizeOf(typeof(ThumbNode))) == ds.Length);
            // Undoes the byte reversal applied by ToByteArray, restoring host order before the
            // bytes are marshaled into the struct.
            for (int i = 0; i < ds.Length / 4; i++)
            {
                Int32 index = i * 4;
                Byte t = ds[index];
                ds[index] = ds[index + 3];
                ds[index + 3] = t;
                t = ds[index + 1];
                ds[index + 1] = ds[index + 2];
                ds[index + 2] = t;
            }
            return (ThumbNode)ThumbsInfo.BytesToObject(ds, typeof(ThumbNode));
        }
    }
    /// <summary>
    /// 缩略图信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct ThumbsInfoEx
    {
        /// <summary>
        /// 未知
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public readonly Int32 Unknown_00_00000000;
        /// <summary>
        /// 未知-0x00000020
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public readonly Int32 Unknown_01_00000020;
        /// <summary>
        /// The declaration order of these fields defines the 52-byte trailer layout in the file;
        /// reordering, adding or removing one changes what ToByteArray writes and where Parse finds
        /// every value.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public readonly Int32 Unknown_03_00000000;
        /// <summary>
        /// 缩略图数量
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        private Int32 node_count;
        /// <summary>
        /// node_count is written into the trailer, but Parse does not use it to decide how many
        /// entries to read.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public readonly Int32 Unknown_05_0000000c;
        /// <summary>
        /// 信息偏移
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public Int32 SelfOffset;
        /// <summary>
        /// SelfOffset is the only trailer value Parse acts on; FileSize is stored alongside it.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public readonly Int32 Unknown_06_00000000;
        [MarshalAs(UnmanagedType.I4)]
        public readonly Int32 Unknown_07_00000000;
        [MarshalAs(UnmanagedType.I4)]
        public readonly Int32 Unknown_08_00000000;
        [MarshalAs(UnmanagedType.I4)]
        public readonly Int32 Unknown_09_00000069;
        /// <summary>
        /// 文件大小
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public Int32 FileSize;
        [MarshalAs(UnmanagedType.I4)]
        public readonly Int32 Unknown_0a_00000002;
        /// <summary>
        /// imth
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public readonly Int32 Unknown_0b_696d7468;
        /// <summary>
        /// 构建文件信息
        /// </summary>
        /// <param name="Count"></param>
        public ThumbsInfoEx(Int32 Count)
        {
            // These fixed values are written into every trailer built here. A trailer read by
            // Parse keeps whatever values the file holds instead.
            this.Unknown_00_00000000 = 0;
            this.Unknown_01_00000020 = 0x20;
            this.Unknown_03_00000000 = 0;
            this.node_count = Count;
            this.Unknown_05_0000000c = 12;
            this.SelfOffset = 0;
            this.Unknown_06_00000000 = 0;
            this.Unknown_07_00000000 = 0;
            this.Unknown_08_00000000 = 0;
            this.Unknown_09_00000069 = 0x69;
            this.FileSize = 0;
            this.Unknown_0a_00000002 = 2;
            this.Unknown_0b_696d7468 = 0x696d7468;
        }
        /// <summary>
        /// 转换为字节数组
        /// </summary>
        /// <returns></returns>
        public Byte[] ToByteArray()
        {
            Byte[] bff = new Byte[Marshal.SizeOf(typeof(ThumbsInfoEx))];
            GCHandle handle = GCHandle.Alloc(this, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(handle.AddrOfPinnedObject(), bff, 0, bff.Length);
                // Applies the same per-Int32 byte reversal as ThumbNode, across all thirteen
                // trailer fields.
                for (int i = 0; i < bff.Length / 4; i++)
                {
                    Int32 index = i * 4;
                    Byte t = bff[index];
                    bff[index] = bff[index + 3];
                    bff[index + 3] = t;
                    t = bff[index + 1];
                    bff[index + 1] = bff[index + 2];
                    bff[index + 2] = t;
                }
                return bff;
            }
            finally
            {
                handle.Free();
            }
        }
        /// <summary>
        /// 从数据文件中解析缩略图文件信息
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static ThumbsInfoEx Parse(Stream stream)
        {
            Byte[] ds = new Byte[Marshal.SizeOf(typeof(ThumbsInfoEx))];
            // The caller must position the stream 52 bytes before its end; ThumbsInfo.Parse does
            // this seek before calling.
            Debug.Assert(stream.Read(ds, 0, Marshal.SizeOf(typeof(ThumbsInfoEx))) == ds.Length);
            for (int i = 0; i < ds.Length / 4; i++)
            {
                Int32 index = i * 4;
                Byte t = ds[index];
                ds[index] = ds[index + 3];
                ds[index + 3] = t;
                t = ds[index + 1];
                ds[index + 1] = ds[index + 2];
                ds[index + 2] = t;
            }
            return (ThumbsInfoEx)ThumbsInfo.BytesToObject(ds, typeof(ThumbsInfoEx));
        }
    }
    /// <summary>
    /// 缩略图格式
    /// </summary>
    public class ThumbFormat
    {
        /// <summary>
        /// 格式ID
        /// </summary>
        public Int32 id;
        /// <summary>
        /// 宽度
        /// </summary>
        public Int32 width;
        /// <summary>
        /// 高度
        /// </summary>
        public Int32 height;
        /// <summary>
        /// 缩略图插入位置
        /// </summary>
        public Padding inset;
        /// <summary>
        /// 边框大小
        /// </summary>
        public Padding border;
        /// <summary>
        /// 边框颜色
        /// </summary>
        public Color borderColor;
        /// <summary>
        /// 缩略创建模式
        /// </summary>
        public ThumbSizeMode sizeMode;
        /// <summary>
        /// 像素格式
        /// </summary>
        public PixelFormat pixelFormat;
        /// <summary>
        /// 是否为单独图片文件
        /// </summary>
        public Boolean separateFile;
        /// <summary>
        /// 结束填充块大小
        /// </summary>
        public Int32 stuffLength;
        #region ---- 构建 ----
        /// <summary>
        /// 图片宽度 包含 插入 边框大小
        /// </summary>
        public Int32 BlockWidth
        {
            get
            {
                // The full block width adds the horizontal extent of the inset and the border. For
                // example, width 120 with inset.Horizontal 4 and border.Horizontal 2 gives 126.
                return this.width + this.inset.Horizontal + this.border.Horizontal;
            }
        }
        /// <summary>
        /// 图片高度 包含 插入 边框大小
        /// </summary>
        public Int32 BlockHeight
        {
            get
            {
                // The block height is built the same way from the vertical extent of the inset and
                // the border.
                return this.height + this.inset.Vertical + this.border.Vertical;
            }
        }
        /// <summary>
        /// 图片块大小 包含 插入 边框大小
        /// </summary>
        public Int32 BlockImageLength
        {
            get
            {
                // The byte count is pixels times bits per pixel divided by 8, with no row padding.
                // For example, 126 x 126 at Format16bppRgb565 gives 126 * 126 * 16 / 8 = 31752.
                // Integer division drops partial bytes, so 3 x 3 at 1 bpp gives 9 / 8 = 1.
                return (this.BlockWidth * this.BlockHeight * this.BitsOfPixel(this.pixelFormat)) / 8;
            }
        }
        /// <summary>
        /// 图片块大小 格式大小
        /// </summary>
        public Int32 ImageLength
        {
            get
            {
                // This is the same calculation using only the visible width and height, leaving
                // out the inset and the border.
                return (this.height * this.width * this.BitsOfPixel(this.pixelFormat)) / 8;
            }
        }
        /// <summary>
        /// 图片块大小 包含 插入 边框大小 结尾填充块
        /// </summary>
        public Int32 BlockLength
        {
            get
            {
                // stuffLength bytes of padding follow each image block, so this is the total space
                // one thumbnail occupies.
                return this.BlockImageLength + this.stuffLength;
            }
        }
        /// <summary>
        /// 图片显示区域
        /// </summary>
        public Rectangle CropRect
        {
            get
            {
                // The visible image starts past the left and top inset and border. For example,
                // inset.Left 2 and border.Left 1 put X at 3, and the rectangle keeps the unpadded
                // width and height.
                return new Rectangle(this.inset.Left + this.border.Left, this.inset.Top + this.border.Top, this.width, this.height);
            }
        }
        /// <summary>
        /// 获取图片格式的 bit 大小
        /// </summary>
        /// <param name="fmt"></param>
        /// <returns></returns>
        private Int32 BitsOfPixel(PixelFormat fmt)
        {
            // Any format not listed, and the Undefined and Extended values, give 0 bits, which
            // makes every length property above return 0.
            switch (fmt)
            {
                case PixelFormat.Format1bppIndexed:
                    return 1;
                case PixelFormat.Format24bppRgb:
                    return 24;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppArgb:
                    return 32;
                case PixelFormat.Format48bppRgb:
                    return 48;
                case PixelFormat.Format4bppIndexed:
                    return 4;
                case PixelFormat.Format64bppPArgb:
                case PixelFormat.Format64bppArgb:
                    return 64;
                case PixelFormat.Format8bppIndexed:
                    return 8;
                case PixelFormat.Format16bppRgb555:
                case PixelFormat.Format16bppRgb565:
                case PixelFormat.Format16bppArgb1555:
                case PixelFormat.Format16bppGrayScale:
                    return 16;
                // Alpha and Canonical are counted as 32 bits per pixel here.
                case PixelFormat.Alpha:
                case PixelFormat.Canonical:
                    return 32;
                case PixelFormat.Undefined:
                case PixelFormat.Extended:
                    return 0;
                case PixelFormat.Max:
                case PixelFormat.Indexed:
                case PixelFormat.Gdi:
                case PixelFormat.PAlpha:
                default:
                    return 0;
            }
        } 
        #endregion
    }
    /// <summary>
    /// 缩略创建模式
    /// </summary>
    public enum ThumbSizeMode
    {
        /// <summary>
        /// 缩放截取
        /// </summary>
        Zoom = 0,
        /// <summary>
        /// 等比调整
        /// </summary>
        Adjust = 1,
    }
}

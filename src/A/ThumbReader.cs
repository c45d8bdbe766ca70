/*
 * Reads and writes a binary trailer: a table of 12-byte chunk records followed by a 13-field
 * header in the last bytes of a stream. Write emits each chunk and then the header through a PSK
 * encoder. Read takes the header from the end, seeks to its ChunkOffset and reads chunks until
 * only the header remains. Field order in each Read and Write pair fixes the layout and must stay
 * matched.
 */
using System;
using System.IO;

using System.Collections.Generic;

namespace A
{
    /// <summary>
    /// 获取Exif缩略图中的有用信息
    /// </summary>
    internal struct ThumbReader
    {
        /// <summary>
        /// Chunks
        /// </summary>
        public ThumbChunk[] Chunks;
        /// <summary>
        /// 头信息
        /// </summary>
        public ThumbHeader Header;
        /// <summary>
        /// 构造函数，初始化
        /// </summary>
        /// <param name="chunkCount"></param>
        public ThumbReader(int chunkCount)
        {
            // Chunk records start zeroed for the caller to fill; the header takes the constructor
            // defaults and records chunkCount.
            Chunks = new ThumbChunk[chunkCount];
            Header = new ThumbHeader(chunkCount);
        }

        /// <summary>
        /// 图像宽
        /// </summary>
        public int ImageWidth
        {
            set { Header.ImageWidth = value; }
        }
        /// <summary>
        /// 数据块偏移
        /// </summary>
        public int ChunkOffset
        {
            set { Header.ChunkOffset = value; }
        }
        /// <summary>
        /// Chunks go first and the header last, as Read expects; ChunkOffset is not set here, so
        /// the caller must assign where the chunks begin.
        /// </summary>
        public void Write(Stream stream)
        {
            using (var hdr = new PSK(new QYJ(stream)))
            {
                foreach (var f in Chunks)
                    f.Write(hdr);
                Header.Write(hdr);
            }
        }
        /// <summary>
        /// 从流中读取头信息和数据块
        /// </summary>
        /// <param name="stream">数据来源</param>
        public void Read(Stream stream)
        {
            // Replaces Chunks and Header on the instance it runs on, so as a struct method it must
            // be called on a variable, not on a copy such as a returned value.
            using (var hdr = new OSK(new QYJ(stream)))
            {
                var headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(ThumbHeader));
                // Needs a seekable stream at least one header long; the marshalled ThumbHeader is
                // 13 Int32 fields, 52 bytes.
                stream.Seek(-headerSize, SeekOrigin.End);
                Header.Read(hdr);
                stream.Seek(Header.ChunkOffset, SeekOrigin.Begin);

                var list = new List<ThumbChunk>();
                // Chunks are read while more than a header's worth of bytes remains. The
                // header's chunkCount is not used, so the chunk table must end exactly where the
                // header begins. E.g. 3 chunks take 36 bytes, followed by the 52-byte header.
                while (stream.Length - stream.Position > headerSize)
                {
                    var chunk = new ThumbChunk();
                    chunk.Read(hdr);
                    list.Add(chunk);
                }
                Chunks = list.ToArray();
            }
        }
        /// <summary>
        /// 所需空间的大小
        /// </summary>
        public int Size { get { return System.Runtime.InteropServices.Marshal.SizeOf(typeof(ThumbChunk)) * Chunks.Length + System.Runtime.InteropServices.Marshal.SizeOf(typeof(ThumbHeader)); } }
    }
    internal struct ThumbChunk
    {
        /// <summary>
        /// dwCompressedSize
        /// </summary>
        public Int32 CompressedSize;
        /// <summary>
        /// dwOffset
        /// </summary>
        public Int32 Offset;
        /// <summary>
        /// dwSize
        /// </summary>
        public Int32 Size;
        /// <summary>
        /// The record layout is compressed size, offset, size, in that order here and in Read.
        /// </summary>
        public void Write(PSK pskEncoder)
        {
            pskEncoder.CB(CompressedSize);
            pskEncoder.CB(Offset);
            pskEncoder.CB(Size);
        }
        public void Read(OSK pskDecoder)
        {
            CompressedSize = pskDecoder.JB();
            Offset = pskDecoder.JB();
            Size = pskDecoder.JB();
        }
    }
    internal struct ThumbHeader
    {
        /// <summary>
        /// dwDataAlignmentOffset
        /// </summary>
        public Int32 AlignmentOffset;
        public Int32 Unknown1;
        /// <summary>
        /// dwUnknown
        /// </summary>
        public Int32 Unknown2;
        /// <summary>
        /// 数据块个数
        /// </summary>
        private Int32 chunkCount;
        /// <summary>
        /// 数据块大小
        /// </summary>
        public Int32 ChunkSize;
        /// <summary>
        /// 数据块偏移
        /// </summary>
        public Int32 ChunkOffset;
        /// <summary>
        /// 缩略图有效图像宽
        /// </summary>
        public Int32 ThumbWidth;
        /// <summary>
        /// 缩略图有效图像高
        /// </summary>
        public Int32 ThumbHeight;
        /// <summary>
        /// 原始图像宽
        /// </summary>
        public Int32 OriginalWidth;
        /// <summary>
        /// 原始图像高
        /// </summary>
        public Int32 OriginalHeight;
        /// <summary>
        /// 图像宽
        /// </summary>
        public Int32 ImageWidth;
        /// <summary>
        /// 未知
        /// </summary>
        public Int32 Unknown3;
        public Int32 Signature;
        /// <summary>
        /// ChunkSize 12 equals the marshalled size of ThumbChunk; the other constants are written
        /// as given.
        /// </summary>
        public ThumbHeader(int chunkCount)
        {
            AlignmentOffset = 0;
            Unknown1 = 32;
            Unknown2 = 0;
            this.chunkCount = chunkCount;
            ChunkSize = 12;
            ChunkOffset = 0;
            ThumbWidth = 0;
            ThumbHeight = 0;
            OriginalWidth = 0;
            OriginalHeight = 105;
            ImageWidth = 0;
            Unknown3 = 2;
            Signature = 1768780904;
        }
        /// <summary>
        /// Reads the fields in exactly the order Write emits them, including the private
        /// chunkCount.
        /// </summary>
        public void Read(OSK pskDecoder)
        {
            AlignmentOffset = pskDecoder.JB();
            Unknown1 = pskDecoder.JB();
            Unknown2 = pskDecoder.JB();
            chunkCount = pskDecoder.JB();
            ChunkSize = pskDecoder.JB();
            ChunkOffset = pskDecoder.JB();
            ThumbWidth = pskDecoder.JB();
            ThumbHeight = pskDecoder.JB();
            OriginalWidth = pskDecoder.JB();
            OriginalHeight = pskDecoder.JB();
            ImageWidth = pskDecoder.JB();
            Unknown3 = pskDecoder.JB();
            Signature = pskDecoder.JB();
        }
        public void Write(PSK pskEncoder)
        {
            pskEncoder.CB(AlignmentOffset);
            pskEncoder.CB(Unknown1);
            pskEncoder.CB(Unknown2);
            pskEncoder.CB(chunkCount);
            pskEncoder.CB(ChunkSize);
            pskEncoder.CB(ChunkOffset);
            pskEncoder.CB(ThumbWidth);
            pskEncoder.CB(ThumbHeight);
            pskEncoder.CB(OriginalWidth);
            pskEncoder.CB(OriginalHeight);
            pskEncoder.CB(ImageWidth);
            pskEncoder.CB(Unknown3);
            pskEncoder.CB(Signature);
        }
    }
}

/*
 * Reads and writes a thumbnail index: a run of fixed-size ThumbNode records (id, offset, size)
 * followed by a trailing ThumbsInfoEx block. ToByteArray writes every node and then the trailer.
 * Parse works backward: it reads the trailer from the stream's end, seeks to the offset the
 * trailer stores, and reads nodes until the trailer begins. Each 4-byte word of a node has its
 * byte order reversed on disk, and raw bytes are mapped to structs through unmanaged memory.
 */
using System.IO;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.SmartPhone {
    public struct ThumbsInfo {
        /// <summary>
        /// Node Type
        /// </summary>
        public ThumbNode[] ThumbNodes;

        /// <summary>
        /// Additional Info
        /// </summary>
        public ThumbsInfoEx thumbEx;

        /// <summary>
        /// Allocates nodeCount default nodes and passes the same count to the trailer's
        /// constructor.
        /// </summary>
        public ThumbsInfo(int nodeCount) {
            ThumbNodes = new ThumbNode[nodeCount];
            thumbEx = new ThumbsInfoEx(nodeCount);
        }

        /// <summary>
        /// put thumbs info while writing
        /// </summary>
        public int FileSize {
            // Write-only; the value is forwarded into the trailer that ToByteArray emits last.
            set {
                thumbEx.FileSize = value;
            }
        }

        public int Offset {
            set {
                // SelfOffset is what Parse later seeks to in order to find the first node record.
                thumbEx.SelfOffset = value;
            }
        }

        public int Size {
            get {
                // Serialized length. For example, with 3 nodes of 12 bytes each (three ints) the
                // node area is 36 bytes, plus the trailer's marshaled size.
                return Marshal.SizeOf(typeof(ThumbNode)) * ThumbNodes.Length + Marshal.SizeOf(typeof(ThumbsInfoEx));
            }
        }

        public byte[] ToByteArray() {
            using (MemoryStream ms = new MemoryStream()) {
                foreach (ThumbNode node in ThumbNodes) {
                    byte[] b = node.ToByteArray();
                    ms.Write(b, 0, b.Length);
                }
                byte[] x = thumbEx.ToByteArray();
                ms.Write(x, 0, x.Length);

                // GetBuffer returns the whole internal buffer, which can be longer than the data
                // written, so only ms.Length bytes are copied out.
                byte[] y = new byte[ms.Length];
                byte[] b2 = ms.GetBuffer();
                Array.Copy(b2, 0, y, 0, y.Length);

                return y;
            }
        }

        public void Parse(Stream stream) {
            int exInfoLen = Marshal.SizeOf(typeof(ThumbsInfoEx));
            // The trailer has a fixed marshaled size, so it starts exactly that many bytes before
            // the end; the stream must be seekable.
            stream.Seek(-exInfoLen, SeekOrigin.End);
            thumbEx = ThumbsInfoEx.Parse(stream);           //解析附加数据
            long mm = stream.Seek(thumbEx.SelfOffset, SeekOrigin.Begin);   //移动到映射表位置

            List<ThumbNode> slist = new List<ThumbNode>();
            ThumbNode node;
            // Reads 12-byte nodes until the position reaches the trailer's start. For example,
            // with a 60-byte stream, a 24-byte trailer and SelfOffset 0, (60 - 24) / 12 gives 3
            // nodes.
            while (stream.Position < stream.Length - exInfoLen) {                 //小于尾巴长度
                node = new ThumbNode();
                node = ThumbNode.Parse(stream);     //解析映射
                slist.Add(node);
            }
            ThumbNodes = slist.ToArray();

        }

        /// <summary>
        ///byte array to object   
        /// </summary>   
        public static object BytesToObject(Byte[] bff, Type type) {
            // Copies the first Marshal.SizeOf(type) bytes of bff into unmanaged memory and
            // marshals them into a new instance of type, so bff must hold at least that many
            // bytes.
            Object obj = null;
            IntPtr bufferPtr = IntPtr.Zero;
            int size = Marshal.SizeOf(type);
            try {
                bufferPtr = Marshal.AllocHGlobal(size);
                Marshal.Copy(bff, 0, bufferPtr, size);
                obj = Marshal.PtrToStructure(bufferPtr, type);
            } finally {
                // The unmanaged buffer is released even when the copy or the marshaling throws.
                if (bufferPtr != IntPtr.Zero) {
                    Marshal.FreeHGlobal(bufferPtr);
                }
            }
            return obj;
        }

        public static byte[] ObjectToBytes(Object value) {
            IntPtr ptr = IntPtr.Zero;
            byte[] bytes = null;
            // Marshals value into unmanaged memory and copies the bytes out in native order,
            // without the per-word swap that ThumbNode applies.
            int size = Marshal.SizeOf(value);
            try {
                ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(value, ptr, true);
                bytes = new byte[size];
                Marshal.Copy(ptr, bytes, 0, size);
            } finally {
                Marshal.FreeHGlobal(ptr);
            }

            return bytes;
        }
    }

    public struct ThumbNode {
        /// <summary>
        /// encode type
        /// </summary>
        public int id;

        /// <summary>
        /// offset
        /// </summary>
        public int offset;

        /// <summary>
        /// int size
        /// </summary>
        public int size;

        public byte[] ToByteArray() {
            // Copies the struct's bytes through a pinned handle, then reverses each 4-byte group
            // so every int is written with its bytes flipped. For example, an id of 1 on a
            // little-endian machine is written as 00 00 00 01.
            byte[] buffer = new byte[Marshal.SizeOf(typeof(ThumbNode))];
            GCHandle pinnedMeta = GCHandle.Alloc(this, GCHandleType.Pinned);
            try {
                Marshal.Copy(pinnedMeta.AddrOfPinnedObject(), buffer, 0, buffer.Length);

                for (int i = 0; i < buffer.Length / 4; i++) {
                    int p = i * 4;
                    byte temp = buffer[p];
                    buffer[p] = buffer[p + 3];
                    buffer[p + 3] = temp;

                    temp = buffer[p + 1];
                    buffer[p + 1] = buffer[p + 2];
                    buffer[p + 2] = temp;
                }

                return buffer;
            } finally {
                // Releases the pin whether or not the copy succeeds.
                pinnedMeta.Free();
            }
        }

        public static ThumbNode Parse(Stream stream) {
            byte[] buffer = new byte[Marshal.SizeOf(typeof(ThumbNode))];
            stream.Read(buffer, 0, buffer.Length);
            // Reverses each 4-byte group again before marshaling, so this method undoes
            // ToByteArray and the two round-trip a node.
            for (int i = 0; i < buffer.Length / 4; i++) {
                int p = i * 4;

                byte temp = buffer[p];
                buffer[p] = buffer[p + 3];
                buffer[p + 3] = temp;

                temp = buffer[p + 1];
                buffer[p + 1] = buffer[p + 2];
                buffer[p + 2] = temp;
            }

            return (ThumbNode)ThumbsInfo.BytesToObject(buffer, typeof(ThumbNode));

        }
    }
}

/*
 * Mirrors a header of 13 big-endian 32-bit integers. The constructor fills fixed values, and
 * ToByteArray copies the struct's memory and then swaps each 4-byte group. Parse applies the same
 * swap to bytes read from a stream and turns them back into a struct. Every field is a 4-byte
 * Int32, so each swap lines up with exactly one field.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    /// <summary>
    /// Field order is the byte order of the header, so adding, removing or reordering fields
    /// changes what is read and written; with 13 Int32 fields Marshal.SizeOf gives 52 bytes.
    /// </summary>
    public struct ThumbsInfoEx
    {
        public readonly Int32 Unknown_00_00000000;                                          // 0x00000000                
        public readonly Int32 Unknown_01_00000020;                                          // 0x00000020
        public readonly Int32 Unknown_03_00000000;                                          // 0x00000000
        private int _Count;                                                                 // 成员数量
        public readonly Int32 Unknown_05_0000000c;                                          // 0x0000000c
        public Int32 SelfOffset;                                                            // 结构体的偏移
        public readonly Int32 Unknown_06_00000000;                                          // 0x00000000
        public readonly Int32 Unknown_07_00000000;                                          // 0x00000000
        public readonly Int32 Unknown_08_00000000;                                          // 0x00000000
        public readonly Int32 Unknown_09_00000069;                                          // 0x00000069
        public Int32 FileSize;                                                              // 结构体大小
        public readonly Int32 Unknown_0a_00000002;                                          // 0x00000002
        public readonly Int32 Unknown_0b_696d7468;                                          // 0x696d7468 imth魔数

        /// <summary>
        /// Count is the only argument. SelfOffset and FileSize start at 0 and are public, so a
        /// caller sets them; every other field gets a fixed constant.
        /// </summary>
        public ThumbsInfoEx(Int32 Count)
        {
            this.Unknown_00_00000000 = 0;
            this.Unknown_01_00000020 = 32;
            this.Unknown_03_00000000 = 0;
            this._Count = Count;
            this.Unknown_05_0000000c = 12;
            this.SelfOffset = 0;
            this.Unknown_06_00000000 = 0;
            this.Unknown_07_00000000 = 0;
            this.Unknown_08_00000000 = 0;
            this.Unknown_09_00000069 = 105;
            this.FileSize = 0;
            this.Unknown_0a_00000002 = 2;
            this.Unknown_0b_696d7468 = 0x696d7468;
        }

        /// <summary>
        /// 转化为字节数据
        /// </summary>
        /// <returns></returns>
        public byte[] ToByteArray()
        {
            byte[] arr = new byte[Marshal.SizeOf(typeof(ThumbsInfoEx))];
            // GCHandle.Alloc on this boxes a copy of the struct and pins it, so the memory copy
            // reads a stable block; the finally frees the handle even if copying throws.
            GCHandle pinnedObject = GCHandle.Alloc(this, GCHandleType.Pinned);
            try
            {
                // 将数据结构拷贝到新分配的内存中
                Marshal.Copy(pinnedObject.AddrOfPinnedObject(), arr, 0, arr.Length);

                // 按4字节翻转字节序
                for (int i = 0; i < arr.Length / 4; i++)
                {
                    // Reverses the four bytes of each group. On a little-endian host, 32 is stored
                    // as 20 00 00 00 and becomes 00 00 00 20.
                    int n = i * 4;
                    byte stuff = arr[n];
                    arr[n] = arr[n + 3];
                    arr[n + 3] = stuff;
                    stuff = arr[n + 1];
                    arr[n + 1] = arr[n + 2];
                    arr[n + 2] = stuff;
                }

                return arr;
            }
            finally
            {
                // 释放固定的内存句柄
                pinnedObject.Free();
            }
        }

        /// <summary>
        /// 解析字节数据
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static ThumbsInfoEx Parse(Stream stream)
        {
            // A null stream leaves every byte zero. Read's returned count is not checked, so a
            // short read leaves the rest of the array zero.
            byte[] arr = new byte[Marshal.SizeOf(typeof(ThumbsInfoEx))];
            if (stream != null)
            {
                stream.Read(arr, 0, arr.Length);
            }
            // Undoes the big-endian order in place, the same swap ToByteArray applies, before the
            // bytes are converted.
            for (int i = 0; i < arr.Length / 4; i++)
            {
                int n = i * 4;
                byte stuff = arr[n];
                arr[n] = arr[n + 3];
                arr[n + 3] = stuff;
                stuff = arr[n + 1];
                arr[n + 1] = arr[n + 2];
                arr[n + 2] = stuff;
            }
            // Conversion of the swapped bytes into the struct is done by ThumbsInfo.BytesToObject.
            return (ThumbsInfoEx)ThumbsInfo.BytesToObject(arr, typeof(ThumbsInfoEx));
        }
    }
}

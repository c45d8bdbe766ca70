/*
 * Declares two sequential-layout thumbnail records that can be marshalled to native memory: a
 * 16-byte inline identifier, then width, height and a trailing int. Each constructor sets fixed
 * dimensions and a zeroed identifier.
 */
using System;
using System.Runtime.InteropServices;
namespace ZALRELIN.Device.IOS.COM
{
    /// <summary>
    /// INJY 小图尺寸
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Thumb120_120
    {
        /// <summary>
        /// SizeConst embeds exactly 16 bytes in the native layout, so each record occupies 16 + 3 ×
        /// 4 = 28 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Guid;

        /// <summary>图片宽度</summary>
        public int ImageWidth;

        /// <summary>图片高度</summary>
        public int ImageHeight;

        public int ul7Zero; 

        public Thumb120_120(int x)
        {
            this.ImageWidth = 120;
            this.ImageHeight = 90;
            this.Guid = new byte[16];
            this.ul7Zero = 0;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Thumb158_158
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Guid;

        /// <summary>图片宽度</summary>
        public int ImageWidth;  
        /// <summary>图片高度</summary>
        public int ImageHeight;
        public int ul7Zero;

        public Thumb158_158(int x)
        {
            this.ImageWidth = 150;
            this.ImageHeight = 150;
            this.Guid = new byte[16];
            this.ul7Zero = 0;
        }
    }
}

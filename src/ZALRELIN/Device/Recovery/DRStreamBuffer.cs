using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// Bytes of a recovered item (a person's picture) kept in native memory that stays valid
    /// during the callback that receives the item.
    /// </summary>
    public struct DRStreamBuffer
    {
        internal IntPtr data;
        internal int length;

        public int Length
        {
            get { return length; }
        }

        /// <summary>A managed copy of the bytes.</summary>
        public byte[] ToArray()
        {
            byte[] bytes = new byte[length];
            if (length > 0)
            {
                Marshal.Copy(data, bytes, 0, length);
            }
            return bytes;
        }
    }
}

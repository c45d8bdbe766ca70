/*
 * Wraps a pointer and reads a 32-bit integer from the memory it points to; an IntPtr converts to
 * it implicitly.
 */
using System;
using System.Runtime.InteropServices;
using ZALRELIN;

namespace ZALRELIN.Device.IOS.COM {
    public class CFIndex {
        internal IntPtr index;
        public CFIndex() { }
        public CFIndex(IntPtr Index) {
            index = Index;
        }

        public int ToInteger() {
            return Marshal.ReadInt32(index);
        }

        public static implicit operator CFIndex(IntPtr Index) {
            return new CFIndex(Index);
        }
    }
}

/*
 * Pairs a start location with a length, both 32-bit, to describe a span.
 */
using System;

namespace ZALRELIN.Device.IOS.COM {
    public struct CFRange {
        public Int32 Location;
        public Int32 Length;
        public CFRange(Int32 l, Int32 len) {
            Location = l;
            Length = len;
        }
    }
}

using System;

namespace ZALRELIN.Device.IOS.Photos
{
    /// <summary>
    /// An EXIF RATIONAL: two unsigned 32-bit integers (numerator, denominator) in the byte order
    /// of the host, as GDI+ hands out property values.
    /// </summary>
    internal class Rational
    {
        private readonly uint numerator;
        private readonly uint denominator;

        public Rational(byte[] value)
            : this(value, 0)
        {
        }

        public Rational(byte[] value, int offset)
        {
            numerator = BitConverter.ToUInt32(value, offset);
            denominator = BitConverter.ToUInt32(value, offset + 4);
        }

        /// <summary>
        /// The value; 0 when the denominator is 0.
        /// </summary>
        public double ToDouble
        {
            get { return denominator == 0 ? 0 : (double)numerator / denominator; }
        }
    }
}

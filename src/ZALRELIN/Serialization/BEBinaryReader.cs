using System;
using System.IO;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// BinaryReader for big-endian data (the byte order of the device's thumbnail index files).
    /// </summary>
    public class BEBinaryReader : BinaryReader
    {
        public BEBinaryReader(Stream input)
            : base(input)
        {
        }

        public override short ReadInt16()
        {
            byte[] b = ReadExactly(2);
            return (short)((b[0] << 8) | b[1]);
        }

        public override ushort ReadUInt16()
        {
            return (ushort)ReadInt16();
        }

        public override int ReadInt32()
        {
            byte[] b = ReadExactly(4);
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        public override uint ReadUInt32()
        {
            return (uint)ReadInt32();
        }

        public override long ReadInt64()
        {
            uint high = ReadUInt32();
            uint low = ReadUInt32();
            return (long)(((ulong)high << 32) | low);
        }

        public override ulong ReadUInt64()
        {
            return (ulong)ReadInt64();
        }

        private byte[] ReadExactly(int count)
        {
            byte[] b = ReadBytes(count);
            if (b.Length < count)
            {
                throw new EndOfStreamException();
            }
            return b;
        }
    }
}

using System.IO;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// BinaryWriter for big-endian data (the byte order of the device's thumbnail index files).
    /// </summary>
    public class BEBinaryWriter : BinaryWriter
    {
        public BEBinaryWriter(Stream output)
            : base(output)
        {
        }

        public override void Write(short value)
        {
            Write((ushort)value);
        }

        public override void Write(ushort value)
        {
            base.Write(new byte[] { (byte)(value >> 8), (byte)value });
        }

        public override void Write(int value)
        {
            Write((uint)value);
        }

        public override void Write(uint value)
        {
            base.Write(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        public override void Write(long value)
        {
            Write((ulong)value);
        }

        public override void Write(ulong value)
        {
            Write((uint)(value >> 32));
            Write((uint)value);
        }
    }
}

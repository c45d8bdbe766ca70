/*
 * Hashes the UTF-8 bytes of a string, or of a long's decimal text, and splits the result: byte 0
 * becomes the prefix and bytes 1 to 8 form the digest, each formatted with a DAV.I format string.
 * The remaining members reverse byte order or rotate 32- and 64-bit values.
 */
using System.Text;


namespace A
{
	internal static partial class COV
	{
		public static bool I(long value, out string prefix, out string digest)
		{
			return COV.I(value.ToString(), out prefix, out digest);
		}

		public static bool I(string value, out string prefix, out string digest)
		{
			byte[] hash = COV.I(Encoding.UTF8.GetBytes(value));
			prefix = hash[0].ToString(DAV.I(19101));
			StringBuilder stringBuilder = new StringBuilder(18);
			// Only hash bytes 1 through 8 are read, so the hash must be at least nine bytes long.
			for (int i = 1; i < 9; i++)
			{
				stringBuilder.AppendFormat(DAV.I(19104), hash[i]);
			}
			digest = stringBuilder.ToString();
			return true;
		}

		private static uint Z(uint value)
		{
			// Reverses byte order, so 0x11223344 becomes 0x44332211.
			return (value & 255u) << 24 | (value & 65280u) << 8 | (value & 16711680u) >> 8 | (value & 4278190080u) >> 24;
		}

		private static ulong DL(ulong value)
		{
			return (value & 255uL) << 56 | (value & 65280uL) << 40 | (value & 16711680uL) << 24 | (value & 4278190080uL) << 8 | (value & 1095216660480uL) >> 8 | (value & 280375465082880uL) >> 24 | (value & 71776119061217280uL) >> 40 | (value & 18374686479671623680uL) >> 56;
		}

		private static uint I(uint value, int count)
		{
			return value << count | value >> 32 - count;
		}

		private static uint Z(uint value, int count)
		{
			return value >> count | value << 32 - count;
		}
	}
}

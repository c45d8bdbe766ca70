/*
 * Reads length-prefixed UTF-16 strings out of a byte table that the static constructor loads from
 * an embedded resource through UJV.
 */
using System.Reflection;
namespace A
{
	internal class DAV
	{
		internal static readonly byte[] ak;
		static DAV()
		{
			if (ak == null)
			{
				string
					
					resourceName = "SU9TRGV2aWNlJA==";

				byte[]

					nameBytes = System.Convert.FromBase64String(resourceName);

				resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				
				System.IO.Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

				ak = UJV.I(97L, resource);
			}
		}
		/// <summary>
		/// The first byte selects the prefix size. A clear top bit means a one-byte length of
		/// 0–127. Bits 10 mean 14 bits over two bytes, and 11 means 30 bits over four. Example:
		/// 0x81 0x04 gives a length of 260 bytes, which is 130 UTF-16 characters.
		/// </summary>
		internal static string I(int offset)
		{
			int length = 0;

			if ((DAV.ak[offset] & 0x80) == 0)
			{
				length = DAV.ak[offset];
				offset++;
			}
			else if ((DAV.ak[offset] & 0x40) == 0)
			{
				length = (DAV.ak[offset] & 0x7F) << 8;
				length |= DAV.ak[offset + 1];
				offset += 2;
			}
			else
			{
				length = (DAV.ak[offset] & 0x3F) << 24;
				length |= DAV.ak[offset + 1] << 16;
				length |= DAV.ak[offset + 2] << 8;
				length |= DAV.ak[offset + 3];
				offset += 4;
			}

			// A zero length returns an empty string without reading any text bytes.
			if (length < 1)
				return string.Empty;

			string text = System.Text.Encoding.Unicode.GetString(DAV.ak, offset, length);
			// Interning makes repeated lookups of the same offset share one string instance.
			return System.String.Intern(text);
		}
	}
}

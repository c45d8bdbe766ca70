/*
 * Static helpers sharing one Random seeded from a new Guid's hash. They produce random four-letter
 * strings, random 64- and 32-bit integers from random bytes, and a formatted number from 0 to 98,
 * and they forward to NEN and FYN.
 */
using System;
using System.Text;

namespace A
{
	internal static class VIV
	{
		public static bool I(string text)
		{
			return !string.IsNullOrEmpty(text) && text.Contains(DAV.I(9530));
		}

		public static string I()
		{
			StringBuilder stringBuilder = new StringBuilder(4);
			for (int i = 0; i < 4; i++)
			{
				// Next(0, 25) returns 0 to 24, so each character is one of A through Y.
				stringBuilder = stringBuilder.Append((char)(65 + random.Next(0, 25)));
			}
			return stringBuilder.ToString();
		}

		public static long adk()
		{
			byte[] array = new byte[8];
			random.NextBytes(array);
			return BitConverter.ToInt64(array, 0);
		}

		public static int adl()
		{
			byte[] array = new byte[4];
			random.NextBytes(array);
			return BitConverter.ToInt32(array, 0);
		}

		public static string Z()
		{
			return string.Format(DAV.I(125687), random.Next(0, 99));
		}

		public static string adi(string text)
		{
			Encoding encoding = Encoding.Unicode;
			return NEN.Z(text, encoding, true);
		}

		public static string Z(string text)
		{
			return NEN.Z(text);
		}

		public static void adj(string path)
		{
			bool flag = FYN.I(path, 1);
		}

		private static readonly Random random = new Random(Guid.NewGuid().GetHashCode());
	}
}

/*
 * Random helpers share one Random seeded from a new Guid's hash code. They produce four-letter
 * strings, large-magnitude integers and a formatted number, check text for a fixed marker, and
 * forward text to OOK.Z.
 */
using System;
using System.Text;

namespace A
{
	internal static class IVF
	{
		private static readonly Random random;

		static IVF()
		{
			random = new Random(Guid.NewGuid().GetHashCode());
		}

		public static bool I(string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				if (text.Contains(VZF.I(12710))) return true;
			}
			return false;
		}

		public static string I()
		{
			StringBuilder stringBuilder = new StringBuilder(4);
			for (int i = 0; i < 4; i++)
			{
				// Next(0, 25) excludes 25, so each code is 65 to 89, which is 'A' through 'Y'.
				stringBuilder.Append((char)(65 + random.Next(0, 25)));
			}
			return stringBuilder.ToString();
		}

		public static long api()
		{
			long num;
			do
			{
				// The loop retries until the value falls outside -100..100 inclusive, so a draw of
				// 42 is rejected and drawn again.
				var bytes = HAG.I(8);
				random.NextBytes(bytes);
				num = BitConverter.ToInt64(bytes, 0);
			}
			while (num >= -100L && num <= 100L);
			return num;
		}

		public static int apj()
		{
			int num;
			do
			{
				var bytes = HAG.I(4);
				random.NextBytes(bytes);
				num = BitConverter.ToInt32(bytes, 0);
			}
			while (num >= -100 && num <= 100);
			return num;
		}

		public static string Z()
		{
			// Next(0, 99) yields 0 to 98.
			return string.Format(VZF.I(145921), random.Next(0, 99));
		}

		public static string apg(string text)
		{
			return OOK.Z(text, Encoding.Unicode, true);
		}

		public static string Z(string text)
		{
			return OOK.Z(text);
		}

		public static void aph(string value)
		{
			var flag = BOK.I(value, 1);
		}
	}

}

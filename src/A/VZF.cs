/*
 * Supplies strings by offset from a byte table loaded once from an embedded resource. The resource
 * name is Base64 text decoded as UTF-8, and the resource bytes pass through UZF.I.
 */
namespace A {
    using System.IO;
    using System.Reflection;
    using System.Text;

    internal class VZF {
        internal static readonly byte[] Table;
        static VZF() {
            if (Table == null) {
                string name = "SU9TRGV2aWNlJA==";
                byte[] bytes = System.Convert.FromBase64String(name);
                name = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
                Table = UZF.I(0x61L, stream);
            }
        }

        internal static string I(int offset) {
            int length = 0;
            // Each string has a length prefix. With the high bit clear, one byte gives 0 to 127;
            // with 10 in the top bits, two bytes give a 14-bit length; with 11, four bytes give a
            // 30-bit length. E.g. 0x81 0x04 gives (0x01 << 8) | 0x04 = 260 bytes, which is 130
            // UTF-16 characters.
            if ((Table[offset] & 0x80) == 0) {
                length = Table[offset];
                offset = offset + 1;
            } else if ((Table[offset] & 0x40) == 0) {
                length = (Table[offset] & -129) << 8;
                length |= Table[offset + 1];
                offset = offset + 2;
            } else {
                length = (Table[offset] & -129 & -65) << 24;
                length |= Table[offset + 1] << 0x10;
                length |= Table[offset + 2] << 8;
                length |= Table[offset + 3];
                offset = offset + 4;
            }
            if (length < 1) {
                return string.Empty;
            }
            string text = Encoding.Unicode.GetString(Table, offset, length);
            // Interning returns one shared instance for equal text.
            return string.Intern(text);
        }
    }
}

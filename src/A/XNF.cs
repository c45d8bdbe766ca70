/*
 * Serves strings by offset from a byte table that the static constructor loads once from a
 * manifest resource, decoded by WNF. Each entry is a 1-, 2- or 4-byte big-endian length prefix
 * followed by that many bytes of UTF-16LE text.
 */
using System;
using System.Reflection;
using System.Text;
using System.IO;

namespace A
{
    internal class XNF
    {
        static internal readonly byte[] stringTable = null;

        static XNF()
        {
            if (stringTable == null)
            {
                // The resource name is stored as Base64 and turned back into text with UTF-8
                // before the lookup.
                string temp = "SU9TRGV2aWNlJA==";
                byte[] tempbyte = Convert.FromBase64String(temp);
                temp = Encoding.UTF8.GetString(tempbyte, 0, tempbyte.Length);
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(temp);

                stringTable = WNF.I(97L, stream);
            }
        }

        /// <summary>
        /// A prefix byte with the top bit clear holds the length itself; for example, 0x0A means 10
        /// bytes, which is 5 characters. A prefix of 10 in the top two bits uses two bytes: 0x81
        /// 0x02 gives 0x0102, which is 258. Otherwise the length takes four bytes with the top two
        /// bits cleared.
        /// </summary>
        static internal string I(int offset)
        {
            int length = 0;
            if ((stringTable[offset] & 0x80) == 0)
            {
                length = stringTable[offset];
                offset++;
            }
            else if ((stringTable[offset] & 0x40) == 0)
            {
                length = (stringTable[offset] & -129) << 8;
                length |= stringTable[offset + 1];
                offset += 2;
            }
            else
            {
                length = (stringTable[offset] & -193) << 24;
                length |= stringTable[offset + 1] << 16;
                length |= stringTable[offset + 2] << 8;
                length |= stringTable[offset + 3];
                offset += 4;
            }

            // A zero length returns string.Empty without reading anything.
            if (length < 1)
            {
                return string.Empty;
            }

            string str = Encoding.Unicode.GetString(stringTable, offset, length);
            // Interning makes repeated lookups of the same entry return one shared instance.
            return string.Intern(str);
        }
    }
}

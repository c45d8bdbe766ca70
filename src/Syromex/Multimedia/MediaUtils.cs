using System;

namespace Syromex.Multimedia
{
    /// <summary>
    /// Media format helpers.
    /// </summary>
    public static class MediaUtils
    {
        /// <summary>
        /// The four-character code of a format name ("M4A ", "AAC "), packed as
        /// mmioFOURCC does: the first character in the lowest byte.
        /// </summary>
        public static int MakeFourCC(string code)
        {
            if (code == null || code.Length != 4)
                throw new ArgumentException("A four-character code has four characters.", "code");
            return (byte)code[0] | ((byte)code[1] << 8) | ((byte)code[2] << 16) | ((byte)code[3] << 24);
        }
    }
}

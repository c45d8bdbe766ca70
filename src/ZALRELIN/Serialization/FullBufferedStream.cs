using System;
using System.IO;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// Gives readers that must seek (tag readers, image decoders) a seekable stream over any
    /// source.
    /// </summary>
    public static class FullBufferedStream
    {
        /// <summary>
        /// Returns source itself when it can seek; otherwise reads it to the end into memory,
        /// closes it and returns the memory stream positioned at its start.
        /// </summary>
        public static Stream Buffered(this Stream source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (source.CanSeek)
            {
                return source;
            }
            var buffer = new MemoryStream();
            using (source)
            {
                source.CopyTo(buffer);
            }
            buffer.Position = 0;
            return buffer;
        }
    }
}

using System;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// An open stream as the source of a file's content. Each OpenRead reads it from its start
    /// when it can seek (otherwise from where it is). A stream the provider does not own is left
    /// open when the reader closes what OpenRead gave; an owned one is closed with it.
    /// </summary>
    public class StreamProvider : IFileProvider
    {
        private readonly Stream stream;
        private readonly string name;
        private readonly bool ownsStream;
        private readonly long start;

        public StreamProvider(Stream stream, bool ownsStream)
            : this(stream, null, ownsStream)
        {
        }

        /// <param name="stream">The content.</param>
        /// <param name="name">The file name the content goes by (its extension tells its type).</param>
        /// <param name="ownsStream">Whether closing the stream OpenRead gives closes this stream.</param>
        public StreamProvider(Stream stream, string name, bool ownsStream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            this.stream = stream;
            this.name = name;
            this.ownsStream = ownsStream;
            this.start = stream.CanSeek ? stream.Position : 0L;
        }

        public bool Exists
        {
            get { return true; }
        }

        /// <summary>The bytes from the start of the content; -1 when the stream cannot tell.</summary>
        public long Length
        {
            get { return stream.CanSeek ? stream.Length - start : -1L; }
        }

        public string GetFileName()
        {
            return name ?? string.Empty;
        }

        public Stream OpenRead(FileOptions options)
        {
            if (stream.CanSeek)
            {
                stream.Position = start;
            }
            return ownsStream ? stream : new NoCloseStream(stream);
        }
    }
}

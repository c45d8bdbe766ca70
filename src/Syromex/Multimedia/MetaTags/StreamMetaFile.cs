using System;
using System.IO;

namespace Syromex.Multimedia.MetaTags
{
    /// <summary>
    /// Reads the tags of a media file from a stream; the format is told by the file name's
    /// extension.
    /// </summary>
    public static class StreamMetaFile
    {
        /// <summary>
        /// The tags of the content of <paramref name="stream"/> (read from its start; it must be
        /// able to seek). The stream is not closed. Throws when the format is not supported or the
        /// content is damaged.
        /// </summary>
        public static AbstractMetaFile Create(string fileName, Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            return new AbstractMetaFile(Open(fileName, stream));
        }

        /// <summary>The tag reader's file over the content of the stream (read from its start).</summary>
        internal static TagLib.File Open(string fileName, Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            // An .m4r ringtone is an MPEG-4 audio file, which the tag reader knows as .m4a.
            string mimeType = fileName != null && fileName.EndsWith(".m4r", StringComparison.OrdinalIgnoreCase) ? "taglib/m4a" : null;
            return TagLib.File.Create(new StreamAbstraction(fileName, stream), mimeType, TagLib.ReadStyle.Average);
        }

        /// <summary>
        /// A stream as the file the tag reader opens; closing it leaves the stream open.
        /// </summary>
        private sealed class StreamAbstraction : TagLib.File.IFileAbstraction
        {
            private readonly string name;
            private readonly Stream stream;

            public StreamAbstraction(string name, Stream stream)
            {
                this.name = name ?? string.Empty;
                this.stream = stream;
            }

            public string Name
            {
                get { return name; }
            }

            public Stream ReadStream
            {
                get { return stream; }
            }

            public Stream WriteStream
            {
                get { return stream; }
            }

            public void CloseStream(Stream stream)
            {
            }
        }
    }
}

using System;
using System.IO;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Passes everything on to an inner stream but leaves it open when closed or disposed, so a
    /// reader or writer wrapped around a stream owned by someone else can be disposed.
    /// </summary>
    public class NoCloseStream : Stream
    {
        private readonly Stream inner;

        public NoCloseStream(Stream inner)
        {
            if (inner == null)
            {
                throw new ArgumentNullException("inner");
            }
            this.inner = inner;
        }

        public override bool CanRead
        {
            get { return inner.CanRead; }
        }

        public override bool CanSeek
        {
            get { return inner.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return inner.CanWrite; }
        }

        public override long Length
        {
            get { return inner.Length; }
        }

        public override long Position
        {
            get { return inner.Position; }
            set { inner.Position = value; }
        }

        public override void Flush()
        {
            inner.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return inner.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            inner.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            inner.Write(buffer, offset, count);
        }

        /// <summary>
        /// Flushes what was written; the inner stream stays open.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && inner.CanWrite)
            {
                inner.Flush();
            }
            base.Dispose(disposing);
        }
    }
}

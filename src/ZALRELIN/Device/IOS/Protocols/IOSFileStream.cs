/*
 * Presents a device file, opened through AFCFileRef, as a .NET Stream covering either the whole
 * file or a window beginning at a given offset. The position field mirrors the device file pointer
 * as an absolute offset. Position, Read, Write and Seek shift it by start, so callers see offsets
 * relative to the window. In window mode, reads and writes are clipped to length and SetLength has
 * no effect. In whole-file mode, writing past the end increases length.
 */
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Interop;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class IOSFileStream : Stream
    {
        public IOSFileStream(AFCFileService file, string path, AFCFileMode fileAccess)
            : this(file, path, fileAccess, 0, 0)
        {
        }

        /// <summary>
        /// start and length select the window, and when both are zero the whole file is used. A
        /// start beyond the end of the file is clamped to the file length; for example, start 500
        /// on a 300-byte file gives a window at 300. If reading the length or seeking throws, the
        /// file reference is disposed and set to null.
        /// </summary>
        public IOSFileStream(AFCFileService fileService, string path, AFCFileMode openMode, long start, long length)
        {
            this.fileService = fileService;
            // The parent directory is created first because opening for write fails when it is
            // missing; a read leaves the device as it is.
            string dir = UnixPath.GetDirectoryName(path);
            bool b = openMode == AFCFileMode.ReadOnly || this.fileService.DirectoryExists(dir);
            if (!b)
            {
                bool c = this.fileService.CreateDirectory(dir);
            }

            fileRef = new AFCFileRef(fileService, path, openMode);
            opened = fileRef.Opened;
            if (opened)
            {
                try
                {
                    fileLength = fileRef.Length;
                    // A positive length with start 0 also turns on slice mode, giving a window
                    // over the first length bytes.
                    sliceMode = start > 0 || length > 0;
                    if (sliceMode)
                    {
                        long slen = Math.Min(start, fileLength);
                        this.start = slen;
                        this.length = length;
                        // Moves the device pointer to start, because Begin is shifted by start in
                        // slice mode.
                        Seek(0, SeekOrigin.Begin);
                    }
                    else
                    {
                        this.start = 0;
                        this.position = 0;
                        this.length = fileLength;
                        long t = Seek(0, SeekOrigin.Begin);
                    }
                }
                catch (System.Exception)
                {
                    fileRef.Dispose();
                    fileRef = null;
                }
            }
        }

        /// <summary>
        /// After the base Stream is closed, the device file reference is released as well.
        /// </summary>
        public override void Close()
        {
            base.Close();
            if (fileRef != null)
            {
                fileRef.Dispose();
            }

        }

        public override void Flush()
        {
            if (fileRef.Opened)
            {
                fileRef.Flush();
            }
        }




        /// <summary>
        /// Reads at the device pointer and advances position by the number of bytes actually read.
        /// In a slice, count is cut to what remains of the window, and 0 is returned at its end;
        /// with length 100, Position 90 and count 64, only 10 bytes are requested.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!Opened)
            {
                throw new ObjectDisposedException(fileRef.Path);
            }
            if (sliceMode)
            {
                if (this.Position >= this.length)
                {
                    return 0;
                }
                count = (int)Math.Min(count, this.length - this.Position);
            }
            int read = fileRef.Read(buffer, offset, count);
            position += read;
            return read;
        }

        /// <summary>
        /// Throws MobileIOException if the device write fails. In a slice, bytes beyond the window
        /// are dropped without error; Position 95 in a window of length 100 with count 20 writes 5
        /// bytes.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!Opened)
            {
                throw new ObjectDisposedException(fileRef.Path);
            }
            if (sliceMode)
            {
                if (this.Position >= this.length)
                {
                    return;
                }
                count = (int)Math.Min(count, this.length - this.Position);
            }
            bool ret = fileRef.Write(buffer, offset, count);
            if (!ret)
            {
                throw new MobileIOException(string.Format("Could not write file '{0}'", fileRef.Path));
            }
            // Window growth is tracked only in length.
            position += count;
            // In whole-file mode start is 0, so gap is the absolute end of the write; writing 10
            // bytes at offset 100 of a 100-byte file makes Length 110.
            long gap = position - start;
            if (gap > this.length)
            {
                this.length = gap;
            }
        }

        /// <summary>
        /// Returns the new position relative to the window. With start 40 and length 100, Seek(-10,
        /// End) becomes Seek(90, Begin), which moves the device pointer to 130 and returns 90.
        /// Positive End offsets stop at 100.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (!Opened)
            {
                throw new ObjectDisposedException(fileRef.Path);
            }
            if (sliceMode)
            {
                switch (origin)
                {
                    case SeekOrigin.Begin:
                        // In a slice, Begin is shifted by start; Current needs no shift, since
                        // fileRef already works relative to the current position.
                        offset += start;
                        break;
                    case SeekOrigin.End:
                        // Seeking from End in a slice is limited to 0 through length, and is then
                        // taken from Begin so the device file pointer moves there too.
                        long off = Math.Min(this.length, this.length + offset);
                        off = Math.Max(0, off);
                        return Seek(off, SeekOrigin.Begin);
                    default:
                        break;
                }
            }
            long pos = fileRef.Seek(origin, offset);
            this.position = pos;
            if (sliceMode)
            {
                pos -= start;
            }
            return pos;
        }

        public override void SetLength(long value)
        {
            // Slice streams ignore SetLength; otherwise the device file is resized and Length is
            // updated to match.
            if (!sliceMode)
            {
                fileRef.SetLength(value);
                this.length = value;
            }
        }

        private bool Opened { get { return this.opened; } }

        /// <summary>
        /// Readable in ReadWrite or ReadOnly mode, and writable in any mode other than ReadMode and
        /// ReadOnly.
        /// </summary>
        public override bool CanRead { get { return opened && (fileRef.Mode == AFCFileMode.ReadWrite || fileRef.Mode == AFCFileMode.ReadOnly); } }

        public override bool CanSeek { get { return opened; } }

        public override bool CanWrite { get { return opened && (fileRef.Mode != AFCFileMode.ReadMode && fileRef.Mode != AFCFileMode.ReadOnly); } }

        public override long Length { get { return length; } }

        public override long Position
        {
            // The getter subtracts start from the absolute pointer, and the setter calls Seek only
            // when the value actually changes.
            get { return position - start; }
            set
            {
                if (value != this.Position)
                {
                    long newpos = Seek(value, SeekOrigin.Begin);
                }
            }
        }

        private AFCFileService fileService;
        private AFCFileRef fileRef;
        private bool sliceMode;
        private bool opened;
        /// <summary>
        /// start is the absolute offset of the window. length is the window size, or in whole-file
        /// mode the file length as extended by writes. position is the absolute device offset.
        /// </summary>
        private long start;
        private long length;
        private long fileLength;
        private long position;
    }
}

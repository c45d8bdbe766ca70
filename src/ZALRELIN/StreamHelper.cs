using System;
using System.IO;
using ZALRELIN.Device;

namespace ZALRELIN
{
    /// <summary>
    /// Stream copies and whole-buffer reads and writes (a device stream may return fewer bytes
    /// than asked for at a time).
    /// </summary>
    public static class StreamHelper
    {
        private const int DefaultBufferSize = 81920;

        /// <summary>Copies the rest of <paramref name="source"/> to <paramref name="dest"/>.</summary>
        public static void CopyTo(Stream source, Stream dest)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (dest == null)
                throw new ArgumentNullException("dest");
            byte[] buffer = new byte[DefaultBufferSize];
            int n;
            while ((n = source.Read(buffer, 0, buffer.Length)) > 0)
                dest.Write(buffer, 0, n);
        }

        /// <summary>
        /// A task (not started) that copies the rest of <paramref name="source"/> to
        /// <paramref name="dest"/> in blocks of <paramref name="bufferSize"/> bytes, reporting its
        /// progress when the source's length is known. Cancelling it stops the copy between two
        /// blocks and fails the task.
        /// </summary>
        public static AsyncTask CopyToAsync(Stream source, Stream dest, int bufferSize)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (dest == null)
                throw new ArgumentNullException("dest");
            if (bufferSize <= 0)
                bufferSize = DefaultBufferSize;
            return AsyncTask.NewTask("CopyStream", (task, size) => Copy(task, source, dest, size), bufferSize, null, null);
        }

        private static bool Copy(AsyncTask task, Stream source, Stream dest, int bufferSize)
        {
            long total = -1;
            long start = 0;
            if (source.CanSeek)
            {
                start = source.Position;
                total = source.Length - start;
            }
            byte[] buffer = new byte[bufferSize];
            long copied = 0;
            int n;
            while ((n = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                if (!task.CanContinue)
                    return false;
                dest.Write(buffer, 0, n);
                copied += n;
                if (total > 0)
                    task.OnProgress((int)Math.Min(100, copied * 100 / total));
            }
            return task.CanContinue;
        }

        /// <summary>
        /// Reads until <paramref name="count"/> bytes are in the buffer or the stream ends; gives
        /// the number read.
        /// </summary>
        public static int FixSizeRead(Stream stream, byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int n = stream.Read(buffer, offset + total, count - total);
                if (n <= 0)
                    break;
                total += n;
            }
            return total;
        }

        /// <summary>
        /// Writes <paramref name="count"/> bytes of the buffer; gives the number written, which is
        /// <paramref name="count"/> unless the write fails with an IO error.
        /// </summary>
        public static int FixSizeWrite(Stream stream, byte[] buffer, int offset, int count)
        {
            try
            {
                stream.Write(buffer, offset, count);
                stream.Flush();
                return count;
            }
            catch (IOException)
            {
                return 0;
            }
        }
    }
}

using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The connected stream socket of a started service (AMDServiceConnectionGetSocket), read and
    /// written with the system calls. Lengths go over the wire as 32-bit big-endian values.
    /// Dispose shuts the socket down and closes it.
    /// </summary>
    public class Socket : IDisposable
    {
        [DllImport("libc", EntryPoint = "send", SetLastError = true)]
        private static extern IntPtr send(int socket, byte[] buffer, IntPtr length, int flags);

        [DllImport("libc", EntryPoint = "recv", SetLastError = true)]
        private static extern IntPtr recv(int socket, byte[] buffer, IntPtr length, int flags);

        [DllImport("libc", EntryPoint = "close")]
        private static extern int close(int socket);

        [DllImport("libc", EntryPoint = "shutdown")]
        private static extern int shutdown(int socket, int how);

        private const int SHUT_RDWR = 2;

        private int fd;
        private readonly object sendLock = new object();
        private readonly object receiveLock = new object();

        public Socket(IntPtr handle)
        {
            this.fd = handle.ToInt32();
        }

        public System.Net.Sockets.SocketType SocketType
        {
            get { return System.Net.Sockets.SocketType.Stream; }
        }

        public bool Connected
        {
            get { return fd > 0; }
        }

        /// <summary>
        /// Sends the value as four big-endian bytes; false when not all could be sent.
        /// </summary>
        public bool Send(uint value)
        {
            return FixSizeSend(ToBigEndian(value));
        }

        /// <summary>
        /// Like <see cref="Send(uint)"/>, but a failed send throws <see cref="IOException"/>.
        /// </summary>
        public bool SendV2(uint value)
        {
            if (!FixSizeSend(ToBigEndian(value)))
            {
                throw new IOException(string.Format("Socket {0}: send failed.", fd));
            }
            return true;
        }

        /// <summary>
        /// Reads four big-endian bytes; false (value 0) when the connection ended first.
        /// </summary>
        public bool Receive(out uint value)
        {
            byte[] buffer = new byte[4];
            if (FixSizeReceive(buffer, 0, 4) == 4)
            {
                value = ((uint)buffer[0] << 24) | ((uint)buffer[1] << 16) | ((uint)buffer[2] << 8) | buffer[3];
                return true;
            }
            value = 0;
            return false;
        }

        public bool FixSizeSend(byte[] buffer)
        {
            return FixSizeSend(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Sends all count bytes, in as many calls as the system needs; false on an error.
        /// </summary>
        public bool FixSizeSend(byte[] buffer, int offset, int count)
        {
            lock (sendLock)
            {
                int sent = 0;
                while (sent < count)
                {
                    int n = Send(buffer, offset + sent, count - sent);
                    if (n <= 0)
                    {
                        return false;
                    }
                    sent += n;
                }
                return true;
            }
        }

        /// <summary>
        /// One send call: the number of bytes sent, or -1 on an error.
        /// </summary>
        public int Send(byte[] buffer, int offset, int count)
        {
            if (fd <= 0)
            {
                return -1;
            }
            byte[] chunk = buffer;
            if (offset != 0)
            {
                chunk = new byte[count];
                Buffer.BlockCopy(buffer, offset, chunk, 0, count);
            }
            return (int)send(fd, chunk, new IntPtr(count), 0);
        }

        /// <summary>
        /// One receive call: the number of bytes read (0 when the peer closed), or -1 on an error.
        /// </summary>
        public int Receive(byte[] buffer, int offset, int count)
        {
            if (fd <= 0)
            {
                return -1;
            }
            byte[] chunk = offset == 0 ? buffer : new byte[count];
            int n = (int)recv(fd, chunk, new IntPtr(count), 0);
            if (n > 0 && offset != 0)
            {
                Buffer.BlockCopy(chunk, 0, buffer, offset, n);
            }
            return n;
        }

        /// <summary>
        /// Reads until count bytes have arrived or the connection ends; returns how many arrived.
        /// </summary>
        public int FixSizeReceive(byte[] buffer, int offset, int count)
        {
            lock (receiveLock)
            {
                int read = 0;
                while (read < count)
                {
                    int n = Receive(buffer, offset + read, count - read);
                    if (n <= 0)
                    {
                        break;
                    }
                    read += n;
                }
                return read;
            }
        }

        /// <summary>
        /// Reads exactly count bytes into a new buffer; false when fewer arrived.
        /// </summary>
        public bool FixSizeReceive(out byte[] buffer, int count)
        {
            buffer = new byte[count];
            return FixSizeReceive(buffer, 0, count) == count;
        }

        /// <summary>
        /// Sends go out at once, so there is nothing to flush.
        /// </summary>
        public void Flush()
        {
        }

        /// <summary>
        /// Shuts the connection down before closing it: a thread still blocked in a receive on it
        /// (a reader loop stopped from another thread) then ends with the end of the stream.
        /// Closing alone leaves that call waiting, and when a signal restarts it, it reads from
        /// whatever connection has been given the same descriptor number meanwhile.
        /// </summary>
        public void Dispose()
        {
            int value = fd;
            fd = 0;
            if (value > 0)
            {
                shutdown(value, SHUT_RDWR);
                close(value);
            }
        }

        private static byte[] ToBigEndian(uint value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}

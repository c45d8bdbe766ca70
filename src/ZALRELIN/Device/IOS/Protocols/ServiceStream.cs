/*
 * Exposes a connected stream socket as a System.IO.Stream that cannot seek. The FileAccess given
 * to the constructor fixes CanRead and CanWrite, and Read and Write pass straight to
 * Socket.Receive and Socket.Send after the usual argument checks, turning any socket exception
 * into an IOException.
 */
using System.Net.Sockets;

using System;
namespace ZALRELIN.Device.IOS.Protocols
{
	public class ServiceStream: System.IO.Stream
	{
		private Socket socket = null;
		private bool readable;
		private bool writeable;
		/// <summary>
		/// Only stream-type sockets are accepted; ReadWrite, and any value other than Read or
		/// Write, enables both directions.
		/// </summary>
		public ServiceStream(Socket socket, System.IO.FileAccess access)
		{
			if (socket == null)
				throw new System.ArgumentNullException(nameof(socket));
			if (socket.SocketType != System.Net.Sockets.SocketType.Stream)
				throw new System.IO.IOException("net_notstream");
			this.socket = socket;
			switch (access)
			{
				case System.IO.FileAccess.Read:
					this.readable = true;
					break;
				case System.IO.FileAccess.Write:
					this.writeable = true;
					break;
				default:
					this.readable = true;
					this.writeable = true;
					break;
			}
		}

		public override int Read(byte[] buffer, int offset, int size)
		{
			if (buffer == null)
				throw new System.ArgumentNullException(nameof(buffer));
			// Offset may equal the buffer length only with size 0; for a 10-byte buffer at offset
			// 8, size 3 fails because only 2 bytes remain.
			if (offset < 0 || offset > buffer.Length)
				throw new System.ArgumentOutOfRangeException(nameof(offset));
			if (size < 0 || size > buffer.Length - offset)
				throw new System.ArgumentOutOfRangeException(nameof(size));
			if (!this.CanRead)
				throw new System.NotSupportedException("net_writeonlystream");
			int bytesRead;
			Socket socket = this.socket;
			if (socket == null)
				throw new System.IO.IOException("net_io_readfailure net_io_connectionclosed");
			try
			{
				// Receive returns 0 once the peer has closed its side, and that 0 is passed on as
				// the end of the stream.
				bytesRead = socket.Receive(buffer, offset, size);
			}
			catch
			{
				// The original exception is dropped, so callers see only this message.
				throw new System.IO.IOException("net_io_readfailure");
			}
			return bytesRead;
		}

		public override void Write(byte[] buffer, int offset, int size)
		{
			if (buffer == null)
				throw new System.ArgumentNullException(nameof(buffer));
			if (offset < 0 || offset > buffer.Length)
				throw new System.ArgumentOutOfRangeException(nameof(offset));
			if (size < 0 || size > buffer.Length - offset)
				throw new System.ArgumentOutOfRangeException(nameof(size));
			if (!this.CanWrite)
				throw new System.NotSupportedException("net_readonlystream");
			Socket socket = this.socket;
			if (socket == null)
				throw new System.IO.IOException("net_io_writefailure net_io_connectionclosed");
			try
			{
				int num = socket.Send(buffer, offset, size);
			}
			catch
			{
				throw new System.IO.IOException("net_io_writefailure");
			}
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new System.NotSupportedException("net_noseek");
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException("net_noseek");
		}

		/// <summary>
		/// Only the base Stream close runs; the socket itself is not closed here and stays with
		/// whoever created it.
		/// </summary>
		public override void Close()
		{
			base.Close();
		}

		public override bool CanRead
		{
			get
			{
				return this.readable;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return this.writeable;
			}
		}

		public override void Flush()
		{
			if (this.socket == null)
				return;
			this.socket.Flush();
		}

		public override long Length
		{
			get
			{
				throw new System.NotSupportedException("net_noseek");
			}
		}

		public override long Position
		{
			get
			{
				throw new System.NotSupportedException("net_noseek");
			}
			set
			{
				throw new System.NotSupportedException("net_noseek");
			}
		}
	}
}

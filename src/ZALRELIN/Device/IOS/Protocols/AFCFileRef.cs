/*
 * Wraps one file opened over an AFC connection that the given service owns, and passes open, read,
 * write, seek, flush and close through to native AppleMobileDevice calls. The constructor opens
 * the file at once. The native file handle is nonzero while the file is open and zero otherwise,
 * and each operation passes it along with the connection handle taken from the service at open.
 * Dispose and the finalizer both go through Close, which flushes before it releases the handle.
 * Open turns native error codes into specific mobile exceptions.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
namespace ZALRELIN.Device.IOS.Protocols
{
	internal class AFCFileRef : IDisposable
	{
		private AFCFileService service;
		private IntPtr afcHandle;
		private long fileHandle;
		private string path;
		private AFCFileMode mode;
		private Interop.AppleMobileDevice.AFCErrorCode errorCode;
		/// <summary>
		/// Shared by all instances: goes up on each successful open and down on each close of a
		/// nonzero handle.
		/// </summary>
		internal static int handleCount;
		public AFCFileRef(AFCFileService service, string path, AFCFileMode mode)
		{
			this.service = service;
			this.mode = mode;
			this.path = path;
			Open();
		}
		~AFCFileRef()
		{
			Dispose(false);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing)
		{
			Close();
		}
		public bool Open()
		{
			// Takes the connection handle from the service again on every call, even when the file
			// is already open.
			this.afcHandle = service.AFCHandle;
			// An open file is not reopened; the call just reports true.
			if (this.fileHandle != 0)
				return true;
			// When the service has no connection, nothing is opened and Open returns false.
			if (this.afcHandle != IntPtr.Zero)
			{
				this.fileHandle = 0;
				this.errorCode = Interop.AppleMobileDevice.AFCFileRefOpen(this.afcHandle, this.path, (int)this.mode, 0, out this.fileHandle);
				if (this.errorCode == Interop.AppleMobileDevice.AFCErrorCode.Success)
				{
					handleCount += 1;
				}
				else if (this.errorCode == Interop.AppleMobileDevice.AFCErrorCode.ReadError || this.errorCode == Interop.AppleMobileDevice.AFCErrorCode.WriteError)
				{
					// A read or write error at open is treated as a broken connection, so the
					// service is stopped before the exception is thrown.
					this.service.Stop();
					throw new MobileDirectoryNotFoundException("AFC Connect Error");
				}
				else
				{
					if (this.errorCode == Interop.AppleMobileDevice.AFCErrorCode.TooManyHandles)
						throw new MobileTooManyOpenFilesException();
					if (this.errorCode == Interop.AppleMobileDevice.AFCErrorCode.FileNotFound)
					{
						// In WriteNew mode a missing path means the parent directory is missing,
						// so its name is reported; other modes report the file itself.
						if (this.mode != AFCFileMode.WriteNew)
							throw new MobileFileNotFoundException(this.path);
						throw new MobileDirectoryNotFoundException(string.Format("Directory '{0}' Not Found.", System.IO.Path.GetDirectoryName(this.path)));
					}
					else
					{
						if (this.errorCode == Interop.AppleMobileDevice.AFCErrorCode.NotEnoughSpace)
							throw new MobileNotEnoughSpaceException();
						if (this.mode == AFCFileMode.WriteNew)
							throw new MobileFileCreateException(string.Format("Could not create file '{0}'", this.path), (int)this.errorCode);
						throw new MobileIOException(string.Format("Could not open file '{0}', Error Code '{1}'", this.path, (int)this.errorCode), (int)this.errorCode);
					}
				}
			}
			return (this.fileHandle != 0);
		}
		public void Close()
		{
			// A zero handle means the file is already closed, so repeated Close or Dispose calls
			// do nothing.
			if (this.fileHandle != 0)
			{
				handleCount -= 1;
				// Flushes first so that buffered writes reach the device before the handle is
				// released.
				Flush();
				Interop.AppleMobileDevice.AFCErrorCode errorCode = Interop.AppleMobileDevice.AFCFileRefClose(afcHandle, this.fileHandle);
				this.fileHandle = 0;
			}
		}
		public void Flush()
		{
			if (this.fileHandle != 0)
			{
				Interop.AppleMobileDevice.AFCFlushData(afcHandle, this.fileHandle);
			}
		}
		/// <summary>
		/// Reads up to count bytes at the current position into buffer at offset; returns how many
		/// were read, 0 at the end of the file. A failed read throws MobileIOException with the AFC
		/// result, so a broken connection is not taken for the end of the file.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0 || count < 0 || offset + count > buffer.Length)
				throw new ArgumentOutOfRangeException("count");
			if (count == 0)
				return 0;
			int len = count;
			// Pinned so the native read can fill the array from offset without the GC moving it;
			// the handle is freed in finally.
			GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				// len goes in as the requested count and comes back as the number of bytes
				// actually read.
				this.errorCode = Interop.AppleMobileDevice.AFCFileRefRead(afcHandle, this.fileHandle, Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset), ref len);
			}
			finally
			{
				pin.Free();
			}
			if (this.errorCode != Interop.AppleMobileDevice.AFCErrorCode.Success)
				throw new MobileIOException(string.Format("Could not read file '{0}', Error Code '{1}'", this.path, (int)this.errorCode), (int)this.errorCode);
			return len;
		}
		/// <summary>
		/// Writes count bytes of buffer from offset at the current position; false when the device
		/// refuses the data (the AFC result is kept in the error code).
		/// </summary>
		public bool Write(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0 || count < 0 || offset + count > buffer.Length)
				throw new ArgumentOutOfRangeException("count");
			if (count == 0)
				return true;
			GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				this.errorCode = Interop.AppleMobileDevice.AFCFileRefWrite(afcHandle, this.fileHandle, Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset), count);
			}
			finally
			{
				pin.Free();
			}
			return this.errorCode == Interop.AppleMobileDevice.AFCErrorCode.Success;
		}
		public void SetLength(long value)
		{
			Interop.AppleMobileDevice.AFCFileRefSetFileSize(this.afcHandle, this.fileHandle, value);
		}
		public long Seek(SeekOrigin origin, long position)
		{
			// The origin is passed as its integer value (Begin 0, Current 1, End 2). A nonzero
			// result is only traced, and the current position is returned either way.
			if ((int)Interop.AppleMobileDevice.AFCFileRefSeek(afcHandle, this.fileHandle, position, (int)origin, 0) != 0)
			{
				Trace.WriteLine(string.Format("AFCFileRefSeek to Origin={0}, offset={1} exception.", origin, position));
			}
			return Position;
		}
		public long Position
		{
			get
			{
				long position;
				Interop.AppleMobileDevice.AFCErrorCode err = Interop.AppleMobileDevice.AFCFileRefTell(afcHandle, fileHandle, out position);
				return position;
			}
			set
			{
				// Origin 0 seeks from the beginning, so value is an absolute offset.
				Interop.AppleMobileDevice.AFCErrorCode ret = Interop.AppleMobileDevice.AFCFileRefSeek(afcHandle, fileHandle, value, 0, 0);
			}
		}
		public long Length
		{
			get
			{
				// Seeks to the end and then back. For example, at position 10 in a 100-byte file
				// it returns 100 and restores position 10.
				long pos = Position;
				long length = Seek(SeekOrigin.End, 0);
				Seek(SeekOrigin.Begin, pos);
				return length;
			}
		}
		public bool Opened
		{
			get { return fileHandle != 0; }
		}
		public string Path
		{
			get { return path; }
		}
		public AFCFileMode Mode
		{
			get { return mode; }
		}
	}
}

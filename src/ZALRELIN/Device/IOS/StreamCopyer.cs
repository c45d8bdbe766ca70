/*
 * Three stream helpers. WriteProcessStream passes every call through to an inner stream, and on
 * each Write it turns the running byte count into a percentage and reports it through
 * IProgressHelper.Async. StreamProcessCopyer copies from a source to a destination in buffer-sized
 * chunks. Before each chunk it checks for a user abort, and after each chunk it reports progress.
 * StreamCopyer runs the same chunked loop with no progress reporting and no abort check.
 */
using System;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
	public class WirteProcessStreamUserAbortException : Exception
	{
		public WirteProcessStreamUserAbortException()
			: base("用户手动停止")
		{

		}
	}

	/// <summary>
	/// 输出流进度条
	/// </summary>
	public class WriteProcessStream : Stream
	{
		Stream m_InnerStream;

		IProgress m_Progress;

		/// <summary>
		/// Running total of bytes written, held at or below m_WriteSize.
		/// </summary>
		long m_SumSpeed;

		long m_WriteSize;

		/// <summary>
		/// This field and the next are passed by ref to IProgressHelper.Async on every Write, so
		/// their state carries over between calls.
		/// </summary>
		SyncResult m_SyncResult;

		int m_SyncResultLockable;

		public WriteProcessStream(Stream stream, IProgress progress, long writeSize)
			: base()
		{
			m_InnerStream = stream;
			m_Progress = progress;
			m_WriteSize = writeSize;
		}

		public override bool CanRead
		{
			get { return m_InnerStream.CanRead; }
		}
		public override bool CanSeek
		{
			get { return m_InnerStream.CanSeek; }
		}
		public override bool CanWrite
		{
			get { return m_InnerStream.CanWrite; }
		}
		public override void Flush()
		{
			m_InnerStream.Flush();
		}
		public override long Length
		{
			get { return m_InnerStream.Length; }
		}
		public override long Position
		{
			get
			{
				return m_InnerStream.Position;
			}
			set
			{
				m_InnerStream.Position = value;
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return m_InnerStream.Read(buffer, offset, count);
		}
		public override void Write(byte[] buffer, int offset, int count)
		{
			m_InnerStream.Write(buffer, offset, count);
			m_SumSpeed += count;
			// Caps the total. With writeSize 1000 and writes that add up to 1200, the sum is held
			// at 1000, so the percentage never goes above 100.
			if (m_WriteSize < m_SumSpeed)
			{
				m_SumSpeed = Math.Min(m_WriteSize, m_SumSpeed);
			}
			// writeSize must be greater than zero because it is the divisor. For example, 250 of
			// 1000 bytes gives 25.
			int iProcess = (int)(m_SumSpeed * 100 / m_WriteSize);

			// The inner write has already finished when this check runs. If Async returns true,
			// the exception stops the caller.
			if (IProgressHelper.Async(m_Progress, ref m_SyncResult, ref m_SyncResultLockable, iProcess))
			{
				throw new WirteProcessStreamUserAbortException();
			}
		}
		public override long Seek(long offset, SeekOrigin origin)
		{
			return m_InnerStream.Seek(offset, origin);
		}
		public override void SetLength(long value)
		{
			m_InnerStream.SetLength(value);
		}
	}

	/// <summary>
	/// 流逐步拷贝
	/// </summary>
	public class StreamProcessCopyer
	{
		Stream m_SrcStream;

		Stream m_DestStream;

		IProgress m_Progress;

		SyncCompletedHandler m_CompleteCallback;

		int m_BufferSize;

		bool m_bInvokeComplete = true;

		public StreamProcessCopyer(Stream srcStream, Stream destStream, IProgress progress, SyncCompletedHandler complete, int bufferSize, bool invokeComplete)
		{
			if (srcStream == null)
			{
				throw new ArgumentNullException("srcStream");
			}
			if (destStream == null)
			{
				throw new ArgumentNullException("destStream");
			}
			if (progress == null)
			{
				throw new ArgumentNullException("progress");
			}
			if (bufferSize <= 0)
			{
				throw new ArgumentNullException("BufferSize");
			}

			m_SrcStream = srcStream;
			m_DestStream = destStream;
			m_Progress = progress;
			m_CompleteCallback = complete;
			m_BufferSize = bufferSize;
			m_bInvokeComplete = invokeComplete;
		}


		public StreamProcessCopyer(Stream srcStream, Stream destStream, IProgress progress, SyncCompletedHandler complete, int bufferSize)
			: this(srcStream, destStream, progress, complete, bufferSize, true)
		{
		}

		public void Excute()
		{
			// Resets the progress state before copying, so results from an earlier run do not show
			// through.
			m_Progress.SyncResult = SyncResult.Doing;
			m_Progress.ErrorText = string.Empty;
			byte[] buffer = new byte[m_BufferSize];
			int readSize;
			long sum = 0;
			try
			{
				// Length is read once. A source that cannot seek throws here, and the catch below
				// records that as Error.
				long total = m_SrcStream.Length;

				while ((readSize = m_SrcStream.Read(buffer, 0, buffer.Length)) > 0)
				{
					sum += readSize;
					// Abort is checked under SyncRoot before the chunk is written, so the chunk
					// just read is dropped.
					lock (m_Progress.SyncRoot)
					{
						if (m_Progress.UserAbort)
						{
							m_Progress.SyncResult = SyncResult.UserAbord;
							break;
						}
					}
					m_DestStream.Write(buffer, 0, readSize);
					m_DestStream.Flush();
					// For example, 300 of 1200 bytes gives 25. Math.Min keeps the value at 100 or
					// below if the source grows past the total read at the start.
					m_Progress.OnProgress(Math.Min((int)(sum / (double)total * 100), 100));
				}
			}
			catch (Exception e)
			{
				// Nothing is rethrown. Any read, write or progress failure ends up only as an
				// Error result with fixed text.
				Loger.WriteLine(string.Format("流拷贝异常:msg={0}", e.Message), LogerLevel.Debug);

				m_Progress.SyncResult = SyncResult.Error;
				m_Progress.ErrorText = "Stream拷贝异常";
			}
			// Completion runs after an abort or an error as well, and it still reports 100. If
			// invokeComplete is false, the result is left only in m_Progress.
			if (m_bInvokeComplete)
			{
				m_Progress.OnProgress(100);
				m_Progress.FireComplete();
				if (null != m_CompleteCallback)//调用完成
				{
					m_CompleteCallback(this, new SyncCompletedEventArgs(null, m_Progress.SyncResult, 0, m_Progress.ErrorText));
				}
			}
		}
	}

	/// <summary>
	/// 流拷贝
	/// </summary>
	public class StreamCopyer
	{
		Stream m_SrcStream;

		Stream m_DestStream;

		int m_BufferSize;

		public StreamCopyer(Stream srcStream, Stream destStream, int bufferSize)
		{
			if (srcStream == null)
			{
				throw new ArgumentNullException("srcStream");
			}
			if (destStream == null)
			{
				throw new ArgumentNullException("destStream");
			}
			if (bufferSize <= 0)
			{
				throw new ArgumentNullException("BufferSize");
			}

			m_SrcStream = srcStream;
			m_DestStream = destStream;
			m_BufferSize = bufferSize;
		}

		/// <summary>
		/// Nothing is caught here, so stream exceptions go straight to the caller.
		/// </summary>
		public void Excute()
		{
			byte[] buffer = new byte[m_BufferSize];
			int readSize;
			long sum = 0;
			long total = m_SrcStream.Length;
			while ((readSize = m_SrcStream.Read(buffer, 0, buffer.Length)) > 0)
			{
				sum += readSize;
				m_DestStream.Write(buffer, 0, readSize);
				m_DestStream.Flush();
			}
		}
	}
}

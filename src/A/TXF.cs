/*
 * Syncs one file to a device. It keeps the source file for the whole export and attaches a
 * progress handler and the connection only while ExecuteExportToDevice runs.
 */
using ZALRELIN;

namespace A
{
	internal class TXF : SXF
	{
		private UJL sourceFile;
		private System.Boolean disposedResourceFlag;

		protected XYE deviceConnection;
		private System.String relativePath;

		/// <param name="syncKind">Video,Audio,Photo，PodCast</param>
		public TXF(System.Object userFileKey, LXH syncKind, USK syncItemType, UJL filePath, ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, JHK operationType)
			: base(userFileKey, syncKind, syncItemType, asyncCompleted, userToken, itemCompleted, operationType)
		{
			this.sourceFile = filePath;
			this.disposedResourceFlag = false;
		}

		protected override void Z(bool disposing)
		{
			base.Z(disposing);
			DisposeResource();
		}

		protected void DisposeResource()
		{
			System.IDisposable disposable = sourceFile as System.IDisposable;
			// The source is disposed only when it is IDisposable and disposedResourceFlag is set;
			// the reference is then dropped.
			if (disposable != null && disposedResourceFlag)
			{
				disposable.Dispose();
				sourceFile = null;
			}
		}

		/// <summary>
		/// 同步文件到手机
		/// </summary>
		internal bool ExecuteExportToDevice(XYE deviceConnection, System.ComponentModel.ProgressChangedEventHandler asyncCompleted)
		{
			// Returns false at once when RB is set.
			if (base.RB) return false;
			base.EE += asyncCompleted;
			try
			{
				this.deviceConnection = deviceConnection;
				return this.I(UserKey);
			}
			catch (System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				System.Diagnostics.Trace.Write(ex.StackTrace);
				// Failures are reported through base.VF with false and the exception, and the
				// method returns false instead of throwing.
				base.VF(false, ex);
				return false;
			}
			finally
			{
				this.deviceConnection = null;
				base.EE -= asyncCompleted;
				DisposeResource();
			}
		}

		protected bool CopyStream(System.IO.Stream source, System.IO.Stream destination)
		{
			int bufferSize = 1048576;
			long length = ((KJL)sourceFile).GAB;

			if (length > 0)
			{
				// The buffer is length/20 rounded down to 4096 bytes, kept between 1 MiB and 2
				// MiB. For 100 MiB: 5242880 is capped to 2097152. For 10 MiB: 524288 is raised to
				// 1048576.
				bufferSize = System.Math.Max(bufferSize, System.Math.Min(2097152, (System.Int32)(length / 20 / 4096) * 4096));
			}

			ITK asyncCopyTask = KSK.I(source, destination, bufferSize);
			return base.UE(asyncCopyTask, 1d);
		}

		public System.String MediaFile
		{
			get
			{
				return relativePath;
			}
			protected set
			{
				relativePath = value;
			}
		}

		public UJL SourceFile
		{
			get { return sourceFile; }
		}
	}
}

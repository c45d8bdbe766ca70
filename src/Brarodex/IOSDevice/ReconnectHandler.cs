/*
 * Decides what a session's task group does once it completes: on success it handles pending files
 * first and otherwise a deferred reconnect, and on failure it clears both. Reconnect optionally
 * restarts the device, then waits for it to reconnect and validate while holding the connection
 * lock; a restart requested while the group is suspended is only recorded for Complete to run
 * later.
 */
using System;
using System.Collections.Generic;

namespace Brarodex.IOSDevice
{
	partial class ReconnectHandler : TaskGroupHandler, IReconnectHandler
	{
		private DeviceSession mSession;
		private bool mReconnectPending;
		private Dictionary<string, PendingFile> mPendingFiles = new Dictionary<string, PendingFile>();

		public ReconnectHandler(DeviceSession session)
		{
			mSession = session;
		}

		protected override bool Complete(GenericTask task, bool succeeded)
		{
			bool result = true;
			if (succeeded)
			{
				// Pending files take precedence, so a recorded reconnect is not run on a
				// completion that finds files queued.
				if (mPendingFiles.Count > 0)
					result = ProcessPendingFiles(task);
				else if (mReconnectPending)
					result = Reconnect(task, mReconnectPending);
			}
			else
			{
				Reset();
			}
			return result;
		}

		internal ITask Replace(DeviceFile source, DeviceFile target, ZALRELIN.Device.SyncCompletedHandler handler, object userData)
		{
			return GenericTask.Create<DeviceFile, DeviceFile>(string.Empty, new TaskJob<DeviceFile, DeviceFile>(DoReplace), source, target, handler, userData);
		}

		/// <summary>
		/// A restart needed after the transfer goes to Reconnect without sending a restart, only
		/// waiting for the device; its outcome does not affect the returned transfer result.
		/// </summary>
		private bool DoReplace(GenericTask task, DeviceFile source, DeviceFile target)
		{
			FileTransferTask transfer = new FileTransferTask(mSession.Services, (FileEntry)source, (FileEntry)target, string.Empty, FileOperation.Replace, (ZALRELIN.Device.SyncCompletedHandler)null, null);
			bool result = false;

			((ILockable)mSession.Connection).Lock(LockScope.All);
			try
			{
				result = task.RunChild(transfer);
				if (((FileTask)transfer).RestartRequired)
					Reconnect(task, false);
			}
			finally
			{
				((ILockable)mSession.Connection).Unlock(true);
			}
			return result;
		}

		public bool Reconnect(GenericTask task, bool restart)
		{
			bool result = false;

			if (restart)
			{
				if (base.IsSuspended)
					return mReconnectPending = true;
			}

			if (((TaskBase)task).IsRunning)
			{
				((ILockable)mSession.Connection).Lock(LockScope.All);
				try
				{
					if (!((IConnectionState)mSession.Connection).IsActive)
						task.AskUser(StringTable.Get(26752), MessageKind.Info);

					bool proceed = true;
					if (restart)
					{
						ITask restartTask = mSession.Connection.Execute(DeviceAction.Restart, (ZALRELIN.Device.SyncCompletedHandler)null, null);
						proceed = task.RunChild(restartTask);
						// A restart child that fails but has ended counts as success and skips the
						// wait, e.g. RunChild false with HasEnded true gives true.
						if (!proceed && restartTask.HasEnded)
							result = true;
					}

					if (proceed)
					{
						((TaskBase)task).Sleep(30000);
						while (((TaskBase)task).IsRunning)
						{
							ITask wait = mSession.Connection.WaitFor(DeviceEvent.Connected, WaitMode.None, (ZALRELIN.Device.SyncCompletedHandler)null, null);
							if (task.RunChild(wait))
							{
								((TaskBase)task).Sleep(1000);
								result = task.RunChild(mSession.Connection.Send(DeviceRequest.Validate, IntPtr.Zero, WaitMode.Blocking, (ZALRELIN.Device.SyncCompletedHandler)null, null));
							}
							if (!result && ((TaskBase)task).IsRunning)
							{
								((TaskBase)task).Sleep(3000);
								continue;
							}
							break;
						}
						task.Report(StringTable.Get(26752), MessageKind.Info, 0d, 0, result ? ProgressState.Completed : ProgressState.Failed);
					}
				}
				finally
				{
					((ILockable)mSession.Connection).Unlock(true);
				}
			}

			// Cleared on every non-deferred path, including when the task is not running and false
			// is returned.
			mReconnectPending = false;
			return result;
		}

		public override void Reset()
		{
			base.Reset();
			mReconnectPending = false;
			mPendingFiles.Clear();
		}

		/// <summary>
		/// Returns the live dictionary, so callers' additions are what Complete later sees.
		/// </summary>
		public Dictionary<string, PendingFile> PendingFiles
		{
			get { return mPendingFiles; }
		}
	}
}

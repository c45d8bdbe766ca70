/*
 * Restores SMS data to an iOS device by way of an iTunes-style backup. OnWork makes a backup under
 * the app data folder, moves the photo library aside with BackupPhotoLibrarySaver, rebuilds the
 * backup with SMSMbdbBuildTask from the local folder, and restores it to the device. After a
 * successful restore it waits out the reboot and puts the photo library back; if the restore
 * fails, the saver's Delete returns the photo folders instead. The device's backup folder is
 * deleted whenever the try block is reached.
 */
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

using System;
using System.Collections.Generic;
namespace ZALRELIN.Device.IOS.Protocols
{
	internal class SMSFullRestoreTask: AsyncTask
	{
		private IOSDevice device;
		private IDirectoryInfoSource localsource;
		private List<Attachment> allAttachs;
		private long totalData;
		private bool wasRebooted;
		private string backupDir;
		private IDirectoryInfoStorage backupStorage;
		public SMSFullRestoreTask(IOSDevice device, long totalData, string localPath, List<Attachment> allAttachs, SyncCompletedHandler completed, object userState): base(completed, userState)
		{
			this.device = device;
			this.localsource = new DirectorySource(localPath);
			this.allAttachs = allAttachs;
			this.totalData = totalData;
		}

		protected override bool OnWork(object workUserState)
		{
			bool result = false;
			AMDevice bd = device.BaseDevice;
			// The backup goes to MyAppDataPath/udid and the device's own files sit one level
			// deeper at MyAppDataPath/udid/udid; only that inner folder is removed at the end.
			backupDir = GetBackupFolder(bd.UDID);
			string deviceBackupDir = Path.Combine(backupDir, bd.UDID);
			DirectorySource deviceSource = new DirectorySource(deviceBackupDir);
			backupStorage = new DirectoryStorage(deviceBackupDir);
			try
			{
				if (device.ITunesManager.SmsBackup(backupDir))
				{
					BackupPhotoLibrarySaver smsg = new BackupPhotoLibrarySaver();
					bool longest = smsg.Backup(this, bd);
					SMSMbdbBuildTask mbdbTask = new SMSMbdbBuildTask(device.BaseDevice, localsource, deviceSource, backupStorage, allAttachs, null, null);
					if (ExecuteTask(mbdbTask, string.Empty, TaskStep.ReadFile, string.Empty, 0.1))
					{
						result = device.ITunesManager.Restore(backupDir, string.Empty);
						wasRebooted = result;
						if (result)
						{
							// Photo data is put back only if the photo backup ran, which needs
							// PhotoData/Sync on the device, and the reboot wait succeeded.
							if (wasRebooted && WaitRebootReady() && longest)
								smsg.Restore(this, device.BaseDevice);
						}
						else
						{
							smsg.Delete(this, device.BaseDevice);
						}
					}
				}
			}
			finally
			{
				RemoveBackup(backupStorage);
			}
			return result;
		}


		/// <summary>
		/// The storage is cast to three further interfaces; a failed cast, like any other error, is
		/// only logged, so it cannot replace the result of OnWork from the finally block.
		/// </summary>
		private void RemoveBackup(IDirectoryInfoStorage storage)
		{
			try
			{
				((IFileSystemInfo)storage).Refresh();
				if (((IFileInfoExists)storage).Exists)
				{
					((IDirectoryInfo)storage).Delete(true);
				}
			}
			catch (Exception ex)
			{
				Loger.WriteLine("Delete temp backup file error: ", ex);
			}
		}

		private bool WaitRebootAuth()
		{
			var waitTask = new AsyncTask(new AsyncTaskWorkCallback(OnWaitAuth), WaitReadyState.WaitLockdownReconnect, null, null);
			var result = this.ExecuteTask(waitTask);
			return result;
		}

		private bool OnWaitAuth(AsyncTask task, object userState)
		{
			bool result = false;
			WaitReadyState wrs = (WaitReadyState)userState;
			// WaitRebootAuth always passes WaitLockdownReconnect, so seconds is -1 here; 10
			// applies only to WaitDisconnect.
			int seconds = wrs == WaitReadyState.WaitDisconnect ? 10 : -1;
			var waitDevice = DeviceListener.AddWait(device.DeviceInfo.UDID, null, null);
			if (task.WaitTaskDone(waitDevice, seconds))
			{
				if (!task.IsCancelled)
				{
					device.DisConnect();
					if (!device.IsAuth())
						device.Connect();
					System.Threading.Thread.Sleep(10 * 1000);
					result = device.IsAuth();
				}
			}
			return result;
		}

		private int GetEncryiTunesBackupFlag(IMobileDevice iOSDevice)
		{
			try
			{
				// Any exception, including a device that is not an IiOSManagers, yields 0, which
				// ends the polling loop in WaitRebootReady.
				int i = (int)(iOSDevice as IiOSManagers).ITunesManager.IsEncryBeforeBackup();
				return i;
			}
			catch
			{
				return 0;
			}
		}

		private bool WaitRebootReady()
		{
			bool result = false;
			// Driver state and event blocking are changed only for the length of the wait and
			// restored in finally, even when an exception escapes.
			DeviceDriverInstallState oldDriverState = device.DeviceInfo.DriverInstallState;
			device.DeviceInfo.DriverInstallState = DeviceDriverInstallState.Android;
			device.IsBlockingEvents = true;
			try
			{
				if (device.DeviceInfo.OSVersionCode < new System.Version(9, 0))
				{
					this.Sleep(30 * 1000);
					this.OnProgress(this.LastPercent, "reboot");
					// Below iOS 9, after a 30-second pause, the device is polled every 5 seconds
					// for as long as the flag query returns -35.
					while (GetEncryiTunesBackupFlag(device) == -35)
						this.Sleep(1 * 5000);
					this.OnProgress(this.LastPercent, "rebootfinish");
					result = true;
				}
				else
				{
					this.Sleep(10 * 1000);
					bool authed = WaitRebootAuth();
					this.OnProgress(this.LastPercent, "reboot");
					result = this.ExecuteTask(device.GetWaitReadyTask(WaitReadyState.WaitLockdownReconnect, null, null));
					result = this.ExecuteTask(device.GetConnectTask(DeviceConnectToStatus.Authenticated, null, null));
					this.OnProgress(this.LastPercent, "rebootfinish");
					// On iOS 9 and later the outcomes of the auth, reconnect and connect steps are
					// overwritten; only cancellation makes the result false.
					if (!this.IsCancelled)
						result = true;
				}
			}
			finally
			{
				device.IsBlockingEvents = false;
				device.DeviceInfo.DriverInstallState = oldDriverState;
			}
			return result;
		}

		private string GetBackupFolder(string udid)
		{
			string backupDir;
			backupDir = Path.Combine(ZalrelinConfig.MyAppDataPath, udid);
			return backupDir;
		}

		public bool WasRebooted
		{
			get
			{
				return this.wasRebooted;
			}
		}
	}
}

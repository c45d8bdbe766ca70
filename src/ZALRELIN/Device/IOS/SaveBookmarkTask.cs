/*
 * Applies queued bookmark save tasks to a local copy of the Safari bookmark database, then pushes
 * the copy back to the device. OnWork calls UpdateAndUpload, which backs up the local file and
 * runs UpdateDB. On failure it restores the backup and marks all bookmarks with DiffType. UpdateDB
 * applies each task inside one BeginUpdate/EndUpdate pair, then uploads by one of two routes. The
 * ATC route writes the database files directly and waits for a reboot; the other route builds and
 * restores a device backup.
 */
using System.Collections.Generic;
using ZALRELIN.Device.Base;
using System.IO;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.IOS
{
	internal class SaveBookmarkTask : AsyncTask
	{
		BookmarkManager owner;
		ICollection<BookmarkSaveTask> tasks;
		public SaveBookmarkTask(BookmarkManager owner, ICollection<BookmarkSaveTask> tasks, SyncCompletedHandler completed, object userState)
			: base(completed, userState)
		{
			this.owner = owner;
			this.tasks = tasks;
		}

		private bool UpdateAndUpload(AMDevice baseDevice)
		{
			bool isSuccess = false;
			string dbPath = BookmarkDownloadDBTask.GetLocalDBPath(baseDevice);
			using (FileBackupHelper backupHelper = new FileBackupHelper(dbPath))
			{
				// The backup is removed after success, or after a successful restore following a
				// failure. If no backup could be made, the file is left as it is.
				bool hasBackup = backupHelper.Backup();
				try
				{
					isSuccess = UpdateDB(baseDevice, dbPath);
				}
				finally
				{
					if (hasBackup)
					{
						if (isSuccess)
						{
							//更新成功,备份无用。删掉。
							backupHelper.Delete();
						}
						else
						{
							//更新失败, 标红所有的项目
							owner.Bookmarks.SyncState = SyncState.DiffType;
							//更新失败,恢复数据库
							if (backupHelper.Restore())
							{
								//恢复物理库成功后,删除备份。
								backupHelper.Delete();
							}
						}
					}
				}
			}
			return isSuccess;
		}
		private bool UpdateDB(AMDevice baseDevice, string dbPath)
		{
			bool isSuccess = true;
			bool hasAtcDoor = baseDevice.Info.HasAtcBackDoor;
			using (IBookmarkDB db = new BookmarkDB(dbPath, owner.Device.BaseDevice.Info.ProductVersion, true))
			{
				// A missing database marks every bookmark with DiffType and fails without running
				// any task.
				if (db.Exists)
				{
					db.BeginUpdate();
					try
					{
						// One step per task plus one for the upload, which UploadFilesByAtc
						// counts.
						this.StepCount = tasks.Count + 1;
						foreach (BookmarkSaveTask task in tasks)
						{
							// Cancelling stops applying tasks, but EndUpdate in the finally block
							// still runs.
							if (IsCancelled) break;
							bool itemSuccess = task.Prepare(db);
							isSuccess |= itemSuccess;
							IncStep();
						}
					}
					finally
					{
						db.EndUpdate();
					}
					if (isSuccess)
					{
						if (baseDevice.Info.ProductVersion.Major < 5)
						{
							// For major versions below 5 the database is disposed before
							// uploading; the using block disposes it again on exit.
							db.Dispose();
						}
						// The ATC route needs both the back door and completed iTunes setup;
						// otherwise the backup route is used.
						if (hasAtcDoor && baseDevice.Info.iTunesSetupComplete)
						{
							isSuccess = UploadFilesByAtc(baseDevice, dbPath);
						}
						else
						{
							isSuccess = UploadFilesByBackup(baseDevice, dbPath);
						}
					}
				}
				else
				{
					owner.Bookmarks.SyncState = SyncState.DiffType;
					isSuccess = false;
				}
			}
			return isSuccess;
		}
		private bool UploadFilesByAtc(AMDevice baseDevice, string bookmarksDBPath)
		{
			bool isSuccess = false;
			string bookmarksDBShm = bookmarksDBPath + "-shm";
			string bookmarksDBWal = bookmarksDBPath + "-wal";
			List<TransactionTask> syncTasks = new List<TransactionTask>();
			syncTasks.Add(new LibraryUploadTask(bookmarksDBPath, "/../Library/Safari/Bookmarks.db", null, null));
			// From major version 5 the -shm and -wal files are sent too. A missing local file is
			// replaced by an empty in-memory stream, so all three device paths are queued.
			if (baseDevice.Info.ProductVersion.Major >= 5)
			{
				if (System.IO.File.Exists(bookmarksDBShm))
				{
					syncTasks.Add(new LibraryUploadTask(bookmarksDBShm, "/../Library/Safari/Bookmarks.db-shm", null, null));
				}
				else
				{
					syncTasks.Add(new LibraryUploadTask(new MemoryStream(), true, "/../Library/Safari/Bookmarks.db-shm", null, null));
				}

				if (System.IO.File.Exists(bookmarksDBWal))
				{
					syncTasks.Add(new LibraryUploadTask(bookmarksDBWal, "/../Library/Safari/Bookmarks.db-wal", null, null));
				}
				else
				{
					syncTasks.Add(new LibraryUploadTask(new MemoryStream(), true, "/../Library/Safari/Bookmarks.db-wal", null, null));
				}
			}

			if (!IsCancelled)
			{
				LibrarySyncTask syncTask = new LibrarySyncTask(baseDevice, syncTasks, null, null);
				isSuccess = base.WaitTaskDone(syncTask);

				if (isSuccess)
				{
					// After a successful upload the task waits for the device to reboot.
					owner.Device.RestoreManager.WaitReboot(this, true);
				}
			}
			IncStep();
			return isSuccess;
		}

		/// <summary>
		/// 使用BackupFolder进行来更新Device上的数据
		/// </summary>
		private bool UploadFilesByBackup(AMDevice baseDevice, string bookmarksDBPath)
		{
			bool isSuccess = true;
			// The restore tree is built from the device's backup folder into its restore folder,
			// both named by UDID.
			string backup = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, baseDevice.UDID);
			MutableDirectoryInfo dstDir = new MutableDirectoryInfo(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));
			MutableDirectoryInfo srcDir = new MutableDirectoryInfo(backup);
			IOSDevice device = owner.Device;

			BookmarksMbdbBuildTask task = new BookmarksMbdbBuildTask(device, srcDir, dstDir, null, null);
			if (ExecuteTask(task))
			{
				// In restore mode the built tree is not restored here, and the step counts as
				// success.
				if (device.IsRestoreMode)
				{
					isSuccess = true;
				}
				else
				{
					isSuccess = ExecuteTask(device.RestoreManager.GetRestoreTask(dstDir, srcDir, null, null));
				}

			}
			else
			{
				isSuccess = false;
			}

			return isSuccess;
		}

		protected override bool OnWork(object workUserState)
		{
			AMDevice baseDevice = owner.Device.BaseDevice;

			return UpdateAndUpload(baseDevice) &&
				base.OnWork(workUserState);
		}
	}
}

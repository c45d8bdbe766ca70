/*
 * Lists a device's mounted storage areas as drives and rebuilds that list in the background
 * through Load. The worker first reloads storage information, then repopulates the list and bumps
 * the sync version, so each finished load gives callers a new version number.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
	internal class DriveList : List<IDeviceDriveInfo>, IDeviceDriveList
	{
		private FileManager2 owner;
		private SyncState syncState;
		private int syncVersion;

		public DriveList(FileManager2 owner)
		{
			this.owner = owner;
		}

		public IDeviceDriveInfo Find(string path)
		{
			// Each drive's root full name is compared with path through the owner's path
			// utilities; the result is null when no drive root matches.
			foreach(IDeviceDriveInfo drive in this)
				if (owner.PathUtils.PathEqual(path, drive.RootDirectory.FullName))
					return drive;
			return null;
		}

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			AsyncTask task = AsyncTask.NewTask(string.Empty, LoadWorker, null, completed, userState);
			task.Start();
			return task;
		}

		private bool LoadWorker(AsyncTask task, object userState)
		{
			IStorageSpaceInfos infos = owner.Device.StorageInfos;
			task.ExecuteTask(IMobileReadSyncHelper.Load(infos, SyncLoadKind.Function));

			// The list is cleared only after the storage info has loaded. Drives are then added
			// memory first, then card, then external card, and any area that is not mounted is
			// skipped.
			Clear();
			IStorageSpaceInfo info = infos.Memory;
			if(info.MountState == StorageMountState.Mounted)
				Add(new IOSDriveInfo(owner, info));

			info = infos.Card;
			if(info.MountState == StorageMountState.Mounted)
				Add(new IOSDriveInfo(owner, info));

			info = infos.ExternalCard;
			if(info.MountState == StorageMountState.Mounted)
				Add(new IOSDriveInfo(owner, info));

			syncState = SyncState.Ready;
			++syncVersion;
			return true;
		}

		public SyncState SyncState
		{
			get { return syncState; }
		}

		public int SyncVersion
		{
			get { return syncVersion; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.Function; }
		}
	}
}

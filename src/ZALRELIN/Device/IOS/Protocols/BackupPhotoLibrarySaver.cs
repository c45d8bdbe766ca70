/*
 * Moves a device's photo library aside and puts it back around another operation. Backup renames
 * the PhotoData Sync and Thumbnails folders into PhotoLibrary_MGBAK, then copies the sync plists
 * and the Photos.sqlite database with its -shm and -wal files there. Restore reverses the moves
 * and copies, then calls Delete; Delete on its own renames the folders back and removes
 * PhotoLibrary_MGBAK. All three work through the device's FileService with the same fixed relative
 * paths, so Backup must run first for the other two to have anything to act on.
 */
using ZALRELIN.Common;

using System.IO;
using System;


namespace ZALRELIN.Device.IOS.Protocols
{
	public class BackupPhotoLibrarySaver
	{
		private const string photoDataSyncDir = "PhotoData/Sync";
		private const string photoDataThumbnailsDir = "PhotoData/Thumbnails";

		private const string backupPhotoDataSyncDir = "PhotoLibrary_MGBAK/PhotoData_Sync";
		private const string backupPhotoDataThumbailsDir = "PhotoLibrary_MGBAK/PhotoData_Thumbnails";

		public BackupPhotoLibrarySaver()
		{
		}

		/// <summary>
		/// Returns true whenever PhotoData/Sync exists, whatever the later renames and copies
		/// report; an exception after that check is logged and still leaves the result true, while
		/// one thrown by the check itself gives false.
		/// </summary>
		public bool Backup(IAsyncTaskExecution parentTask, AMDevice device)
		{
			bool result = false;
			try
			{
				result = device.FileService.DirectoryExists(photoDataSyncDir);
				if (result)
				{
					// The parent folder is created first because both renames target paths inside
					// it.
					bool temp = device.FileService.CreateDirectory("PhotoLibrary_MGBAK");
					bool temp2 = device.FileService.Rename(photoDataSyncDir, backupPhotoDataSyncDir);
					bool temp3 = device.FileService.Rename(photoDataThumbnailsDir, backupPhotoDataThumbailsDir);

					bool currentLibraryUUIDPlist = CopyHandleException(parentTask, device, "Photos/Sync/CurrentLibraryUUID.plist"
						, "PhotoLibrary_MGBAK/CurrentLibraryUUID.plist");
					bool photoLibraryPlist = CopyHandleException(parentTask, device, "Photos/Sync/PhotoLibrary.plist.lastsynced"
						, "PhotoLibrary_MGBAK/PhotoLibrary.plist.lastsynced");
					bool photoSqlite = CopyHandleException(parentTask, device, "PhotoData/Photos.sqlite", "PhotoLibrary_MGBAK/Photos.sqlite");
					bool photoShm = CopyHandleException(parentTask, device, "PhotoData/Photos.sqlite-shm", "PhotoLibrary_MGBAK/Photos.sqlite-shm");
					bool photoWal = CopyHandleException(parentTask, device, "PhotoData/Photos.sqlite-wal", "PhotoLibrary_MGBAK/Photos.sqlite-wal");
				}
			}
			catch (Exception ex)
			{
				Loger.WriteLine("Backup Photo Library error: ", ex);
			}
			return result;
		}

		/// <summary>
		/// Acts only when the backed-up Sync folder exists, otherwise returns false and touches
		/// nothing; the current Sync and Thumbnails folders are deleted before the backup copies
		/// are renamed into their place.
		/// </summary>
		public bool Restore(IAsyncTaskExecution parentTask, AMDevice device)
		{
			bool result = false;
			if (device.FileService.DirectoryExists(backupPhotoDataSyncDir))
			{
				bool temp = device.FileService.DeleteDirectory(photoDataSyncDir);
				bool temp2 = device.FileService.DeleteDirectory(photoDataThumbnailsDir);
				bool temp3 = device.FileService.Rename(backupPhotoDataThumbailsDir, photoDataThumbnailsDir);
				// The result reflects the Sync rename and the database copies only. The Thumbnails
				// rename and the plist copies are ignored, and so is a -shm or -wal file the backup
				// does not hold.
				result = device.FileService.Rename(backupPhotoDataSyncDir, photoDataSyncDir);
				result &= CopyHandleException(parentTask, device, "PhotoLibrary_MGBAK/Photos.sqlite", "PhotoData/Photos.sqlite");
				result &= CopyHandleException(parentTask, device, "PhotoLibrary_MGBAK/Photos.sqlite-shm", "PhotoData/Photos.sqlite-shm")
					|| !device.FileService.FileExists("PhotoLibrary_MGBAK/Photos.sqlite-shm");
				result &= CopyHandleException(parentTask, device, "PhotoLibrary_MGBAK/Photos.sqlite-wal", "PhotoData/Photos.sqlite-wal")
					|| !device.FileService.FileExists("PhotoLibrary_MGBAK/Photos.sqlite-wal");

				CopyHandleException(parentTask, device, "PhotoLibrary_MGBAK/CurrentLibraryUUID.plist", "Photos/Sync/CurrentLibraryUUID.plist");
				CopyHandleException(parentTask, device, "PhotoLibrary_MGBAK/PhotoLibrary.plist.lastsynced", "Photos/Sync/PhotoLibrary.plist.lastsynced");
				// Delete runs only on success; by then both folders have been renamed back, so its
				// main effect is removing PhotoLibrary_MGBAK and the copied files in it.
				bool temp4 = result && Delete(parentTask, device);
			}
			return result;
		}

		/// <summary>
		/// Returns true whatever the two renames and the folder deletion report.
		/// </summary>
		public bool Delete(IAsyncTaskExecution parentTask, AMDevice device)
		{
			bool result1 = device.FileService.Rename(backupPhotoDataSyncDir, photoDataSyncDir);
			bool result2 = device.FileService.Rename(backupPhotoDataThumbailsDir, photoDataThumbnailsDir);
			bool result3 = device.FileService.DeleteDirectory("PhotoLibrary_MGBAK");
			return true;
		}

		/// <summary>
		/// Turns an exception from the copy into a logged false, so callers see a thrown failure
		/// and a refused copy alike.
		/// </summary>
		private bool CopyHandleException(IAsyncTaskExecution parentTask, AMDevice device, string path, string newPath)
		{
			bool result = false;
			try
			{
				result = device.FileService.Copy(parentTask, path, newPath);
			}
			catch (Exception ex)
			{
				Loger.Write("Copy File Error: ", ex);
			}
			return result;
		}
	}
}

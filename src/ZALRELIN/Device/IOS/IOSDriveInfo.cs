/*
 * Captures one storage area's sizes, medium, mount state and name as a fixed snapshot at
 * construction, together with a root directory object for its root path. The values do not follow
 * later changes to the storage; DriveList builds new objects on each load. DriveType is always
 * Removable, and the volume label and format are empty.
 */
using System.IO;

namespace ZALRELIN.Device.IOS
{
	internal class IOSDriveInfo : IDeviceDriveInfo
	{
		private FileManager2 owner;
		private string name;
		private long totalSize;
		private long totalFreeSpace;
		private long availableFreeSpace;
		private bool isReady;
		private StoreMedium medium;
		private IDeviceDirectoryInfo rootDirectory;

		public IOSDriveInfo(FileManager2 owner, IStorageSpaceInfo storage)
		{
			this.owner = owner;

			totalSize = storage.Total;
			// Total free space and available free space both come from storage.Available.
			totalFreeSpace = storage.Available;
			availableFreeSpace = storage.Available;
			isReady = storage.MountState == StorageMountState.Mounted;
			medium = storage.StoreMedium;
			name = storage.Name;
			// A missing name is filled in by medium: SystemDisk becomes "System"; FlashMemory,
			// MemoryCard and Composition become "Card"; any other medium keeps the null or empty
			// name.
			if(string.IsNullOrEmpty(name))
			{
				switch(storage.StoreMedium)
				{
				case StoreMedium.SystemDisk:
					name = "System";
					break;
				case StoreMedium.FlashMemory:
				case StoreMedium.MemoryCard:
					name = "Card";
					break;
				case StoreMedium.Composition:
					name = "Card";
					break;
				}
			}
			rootDirectory = new IOSDirectoryInfo(owner, null, storage.RootPath);
		}

		#region IDeviceDriveInfo Members
		public IDeviceDirectoryInfo RootDirectory
		{
			get { return rootDirectory; }
		}
		#endregion

		#region IDeriveInfo Members
		IDirectoryInfo IDriveInfo.RootDirectory
		{
			get { return RootDirectory; }
		}

		public long TotalSize
		{
			get { return totalSize; }
		}

		public long TotalFreeSpace
		{
			get { return totalFreeSpace; }
		}

		public long AvailableFreeSpace
		{
			get { return availableFreeSpace; }
		}

		public string Name
		{
			get { return name; }
		}

		public string VolumeLabel
		{
			get { return string.Empty; }
		}

		public DriveType DriveType
		{
			get { return DriveType.Removable; }
		}

		public string DriveFormat
		{
			get { return string.Empty; }
		}
		#endregion
		
		#region StoreMedium
		public StoreMedium StoreMedium
		{
			get { return medium; }
		}
		#endregion
		
		#region 是否可用
		public bool IsReady
		{
			get { return isReady; }
		}
		#endregion
	}
}

/*
 * Base for IOS file and directory entries that carries the owning FileManager2 and an optional
 * parent directory. Saving is deferred: Save asks the subclass for a task and queues it on the
 * owner's transaction, so nothing reaches the device until that transaction commits. Refresh
 * reloads the entry's metadata from the device. Delete goes straight to the owner by full path and
 * bypasses the queue.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
	/// <summary>
	/// 增加一个函数GetSaveTask，Save里添加到队列里
	/// </summary>
	internal abstract class IOSFileSystemInfo : 
		BaseDeviceFileSystemInfo, 
		IFileSystemInfo,
		IFileSystemInfoExists,
		IFileSystemInfoTime,
		IFileSystemInfoDeletion,
		IMobileItemSync
	{
		protected FileManager2 owner;
		protected IOSDirectoryInfo parent;

		public IOSFileSystemInfo(FileManager2 owner, IOSDirectoryInfo parent, string path)
			: base(path)
		{
			this.owner = owner;
			this.parent = parent;
		}

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			AsyncTask task = GetSaveTask(completed, userState);
			owner.AddTaskDelayCommit(task);
			return task;
		}

		void IFileSystemInfoDeletion.Delete()
		{
			owner.Delete(this.FullName);
		}

		public abstract AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState);

		/// <summary>
		/// After a saved change the entry matches the device (a deleted one leaves its list), so
		/// the next save does not send the change again. Returns the save result.
		/// </summary>
		protected bool AcceptSaved(bool saved)
		{
			if (saved)
				AcceptChanges();
			return saved;
		}

		public void Refresh()
		{
			IDeviceFileInfo fileInfo = owner.GetFileInfo(FullName);
			if(fileInfo != null)
			{
				// The updates are made between BeginEdit and EndEdit. When the device returns no
				// info, the entry is left unchanged.
				BeginEdit();
				Name = fileInfo.Name;
				Extension = System.IO.UnixPath.GetExtensionWithoutDot(fileInfo.Name);
				CreationTime = fileInfo.CreationTime;
				LastWriteTime = fileInfo.LastWriteTime;
				FileType = fileInfo.IsFolder ? FileSystemType.Directory : FileSystemType.File;
				// An entry counts as read-only when the Writable bit is absent from its
				// attributes.
				IsReadOnly = ((fileInfo.FileAttributes & FileAttribute.Writable) != FileAttribute.Writable);
				// Only IOSFileInfo2 entries take the length; other kinds skip it.
				IOSFileInfo2 temp = this as IOSFileInfo2;
				if(temp != null)
					temp.Length = fileInfo.Length;
				EndEdit();
			}
		}

		#region IFileSystemInfo Members
		public IFileSystemPathUtils PathUtils
		{
			get { return UnixPathUtilsBase.Instance; }
		}

		public FileManager2 Owner
		{
			get { return owner; }
		}

		public IOSDirectoryInfo Parent
		{
			get
			{
				// The parent is built on first use from the directory part of FullName and then
				// cached. That new parent is created with a null parent of its own.
				if(parent == null)
					parent = new IOSDirectoryInfo(owner, null, System.IO.UnixPath.GetDirectoryName(this.FullName));
				return parent;
			}
		}

		IDirectoryInfo IFileSystemInfo.Parent
		{
			get { return Parent; }
		}
		#endregion
	}
}

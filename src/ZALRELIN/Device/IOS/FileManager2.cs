/*
 * Extends FileManager with a drive list, Unix-style path handling, directory listing and a
 * transaction. Item save tasks are queued on the transaction through AddTaskDelayCommit and are
 * handed on only when Commit is called with a batch count. Begin, Rollback, Commit and
 * InTransaction simply delegate to that one Transaction instance.
 */
namespace ZALRELIN.Device.IOS
{
	internal class FileManager2 : FileManager, IFileManager2, IMobileResManager, IMobileTransaction, IMobileResLoadWay
	{
		#region constructor
		public FileManager2(IOSDevice device)
			: base(device)
		{
			drives = new DriveList(this);
			transaction = new Transaction();
		}
		#endregion

		#region Private Member
		private DriveList drives;
		private Transaction transaction;
		#endregion

		#region IFileManager Member
		public IFileSystemPathUtils PathUtils
		{
			get { return UnixPathUtilsBase.Instance; }
		}

		public IDeviceDriveList Drives
		{
			get { return drives; }
		}
		#endregion

		#region IFileManager2 Member
		public IDeviceFileInfoList GetContents(string path, string searchPattern)
		{
			// Builds a temporary directory object for the path, with no parent, and lists the
			// entries that match searchPattern.
			IOSDirectoryInfo dir = new IOSDirectoryInfo(this, null, path);
			return dir.GetContents(searchPattern);
		}
		#endregion

		#region IMobileTransaction Member
		public bool BeginTransaction()
		{
			transaction.Begin();
			// Returns true without checking any result from Begin.
			return true;
		}

		public void Rollback()
		{
			transaction.Rollback();
		}

		public void AddTaskDelayCommit(AsyncTask task)
		{
			transaction.AddTaskDelayCommit(task);
		}

		public IAsyncTask Commit(int batchCount, SyncCompletedHandler completed, object userState)
		{
			return transaction.Commit(batchCount, completed, userState);
		}

		public bool InTransaction
		{
			get { return transaction.InTransaction; }
		}

		public int BatchCount
		{
			get { return -1; }
		}
		#endregion

		#region IMobileResLoadWay Members

		public MobileResLoadWays LoadWays
		{
			get { return MobileResLoadWays.Separately; }
		}

		#endregion
	}
}

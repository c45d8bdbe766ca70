/*
 * Backup task that adds ForceFullBackup to whatever options it is given and overrides both
 * file-check hooks to accept every file.
 */
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Properties;



namespace ZALRELIN.Device.IOS.Protocols
{
	public class FullBackupTask: BackupTask
	{
		public FullBackupTask(AMDevice device, IDirectoryInfoSource source, IDirectoryStorage storage
			, AppleBackupOptions options, SyncCompletedHandler completed, object userState)
			: base(device, source, storage, options | AppleBackupOptions.ForceFullBackup
			, completed, userState)
		{
		}

		/// <summary>
		/// Accepts the file and leaves outFileName as the caller passed it.
		/// </summary>
		protected override bool OnCheckBackupFile(string fileName, string hashFileName, ref string outFileName)
		{
			return true;
		}

		protected override bool OnCheckIncBackupFile(string domain, string fileName, string hashFileName)
		{
			return true;
		}
	}
}

using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Asks the backup to include only the browser history database for the device's major version,
    /// and completes once the needed files are present.
    /// </summary>
    internal class BrowserHistoryBackupHandler : BackupHandler
    {
        private AMDevice device;

		/// <summary>
		/// Shared static empty map, so no directories are included.
		/// </summary>
		static Dictionary<string, string> dbincludedirs = new Dictionary<string, string>();

        public BrowserHistoryBackupHandler(AMDevice device)
			: base(GetDBFiles(device), dbincludedirs, BackupHandler.CompleteWhith.NeedFiles)
        {
            this.device = device;
        }

        private static Dictionary<string, string> GetDBFiles(AMDevice device)
        {
            int ver = device.Info.ProductVersion.Major;
            Dictionary<string, string> dbfiles = new Dictionary<string, string>();

			// Major version 8 and up, major version 7, and earlier versions each use a different
			// backup file name.
			if (ver >= 8)
            {
                dbfiles.Add("e783468c006e3f755a0acf822ee10af89e8b6a87", "e783468c006e3f755a0acf822ee10af89e8b6a87");
            }
			else if (ver >= 7)
			{
				dbfiles.Add("ed97e59725963139ae11700fb04727f19b951e4e", "ed97e59725963139ae11700fb04727f19b951e4e");
			}
			else
			{
				dbfiles.Add("1de2bb2050eb7146bf5296cdd4927ffd489f4a13", "1de2bb2050eb7146bf5296cdd4927ffd489f4a13");
			}

            return dbfiles;
        }
    }
}

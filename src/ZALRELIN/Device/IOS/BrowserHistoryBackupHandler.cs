/*
 * Sets up a backup handler that fetches only the browser history database file matching the
 * device's iOS version. GetDBFiles picks one file id for major version 8 and up, 7, or earlier,
 * and maps that id to the device's backup path for it. The include-directory map is a static,
 * empty dictionary shared by all instances.
 */
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    internal class BrowserHistoryBackupHandler : BackupHandler
    {
        private AMDevice device;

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

			// Exactly one id is added, so the map always has a single entry.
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

            // The copy lands in the local folder at the file's backup path (xx/fileid from iOS 10
            // on), where BrowserHistoryDownloadDBTask.GetLocalDBPath and the restore look for it.
            foreach (string fileId in new List<string>(dbfiles.Keys))
            {
                dbfiles[fileId] = device.GetBackupFilePath(fileId);
            }
            return dbfiles;
        }
    }
}

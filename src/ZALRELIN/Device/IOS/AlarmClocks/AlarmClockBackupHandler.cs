/*
 * Chooses which backup entries an alarm-clock backup needs. The constructor adds two keys to
 * needfiles: one picked by the device OS version and one added for every version. It also passes
 * the static dbfiles dictionary, shared by all instances, to the BackupHandler base.
 */
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.AlarmClocks
{
	class AlarmClockBackupHandler : BackupHandler
	{
		private AMDevice device;
		private static Dictionary<string, string> dbfiles = new Dictionary<string, string>();

		public AlarmClockBackupHandler(AMDevice device)
			: base(dbfiles, null, BackupHandler.CompleteWhith.NeedFiles)
		{
			this.device = device;
			// Branches are tested newest first, so each device gets exactly one of the five
			// version keys. For example, 9.2 fails the 9.3.0 test and takes the major-9 branch,
			// and 8.4 takes the major-7 branch.
			if (device.Info.ProductVersion.Major >= 12)
			{
				needfiles["cc723e4537a6d5120fb720dda7dd18b10f3f4a97"] = "cc723e4537a6d5120fb720dda7dd18b10f3f4a97";
			}
			else if (device.Info.ProductVersion >= new System.Version(9, 3, 0))
			{
				needfiles["10d00bb4c9eddd89f462d1d19a1e0b352870d738"] = "10d00bb4c9eddd89f462d1d19a1e0b352870d738";
			}
			else if (device.Info.ProductVersion.Major >= 9)
			{
				needfiles["38a7bc2f8af43c0fbe14088e46608261a45868c0"] = "38a7bc2f8af43c0fbe14088e46608261a45868c0";
			}
			else if (device.Info.ProductVersion.Major >= 7)
			{
				needfiles["d17178b36c7ed04b7da6802ac579c9bb5edc4892"] = "d17178b36c7ed04b7da6802ac579c9bb5edc4892";
			}
			else
			{
				needfiles["40f85bf64e662a9fad385d4ae4c56352a2355443"] = "40f85bf64e662a9fad385d4ae4c56352a2355443";
			}
			needfiles["f30d6ef41c65177e0d949cbbefa7e114bb39a212"] = "f30d6ef41c65177e0d949cbbefa7e114bb39a212";
		}
	}
}

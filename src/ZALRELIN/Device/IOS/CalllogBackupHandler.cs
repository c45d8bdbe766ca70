/*
 * Sets up a backup handler for call-history databases. It includes two fixed device directories
 * and lists no files. It also requires one needed-file key, chosen by the device's major version,
 * to complete.
 */
using System.Collections.Generic;

using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class CalllogBackupHandler : BackupHandler
    {
        private AMDevice device;

        public CalllogBackupHandler(AMDevice device)
            : base(dbfiles, dbincludedirs, BackupHandler.CompleteWhith.NeedFiles)
        {
            this.device = device;

            // Major version 8 and later use one key and earlier versions use the other; each key
            // maps to itself.
            if (device.Info.ProductVersion.Major >= 8)
            {
                needfiles["5a4935c78a5255723f707230a451d79c540d2741"] = "5a4935c78a5255723f707230a451d79c540d2741";
            }
            else
            {
                needfiles["2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca"] = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";
            }
        }

        static Dictionary<string, string> dbfiles = new Dictionary<string, string>();
        static Dictionary<string, string> dbincludedirs = new Dictionary<string, string>()
        {
            {"/var/mobile/Library/CallHistoryDB/", ""},
            {"/var/wireless/Library/CallHistory/", ""},
        };
    }
}

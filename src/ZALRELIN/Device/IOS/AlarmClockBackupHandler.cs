/*
 * Builds the needed-file table for a backup handler. It picks one file id by the device's OS
 * version and always adds one more. The base receives a shared dictionary with no entries, and the
 * constructor then fills the needed-file table with ids that map to themselves.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Configuration;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    internal class AlarmClockBackupHandler : BackupHandler
    {
        private AMDevice device;
        public AlarmClockBackupHandler(AMDevice device)
            : base(dbfiles, null, CompleteWhith.NeedFiles)
        {
            this.device = device;
            // The branches are checked top-down and only the first match adds an id. For example,
            // 9.2.1 fails the first two tests and lands on the Major >= 9 branch, while 9.3.0
            // itself takes the second.
            if (device.Info.ProductVersion.Major >= 12)
            {
                needfiles["cc723e4537a6d5120fb720dda7dd18b10f3f4a97"] =
                              "cc723e4537a6d5120fb720dda7dd18b10f3f4a97";
            }
            else if (device.Info.ProductVersion >= new Version(9, 3, 0))
            {
                needfiles["10d00bb4c9eddd89f462d1d19a1e0b352870d738"] =
                              "10d00bb4c9eddd89f462d1d19a1e0b352870d738";
            }
            else if (device.Info.ProductVersion.Major >= 9)
            {
                needfiles["38a7bc2f8af43c0fbe14088e46608261a45868c0"] =
                              "38a7bc2f8af43c0fbe14088e46608261a45868c0";
            }
            else if (device.Info.ProductVersion.Major >= 7)
            {
                needfiles["d17178b36c7ed04b7da6802ac579c9bb5edc4892"] =
                              "d17178b36c7ed04b7da6802ac579c9bb5edc4892";
            }
            else
            {
                needfiles["40f85bf64e662a9fad385d4ae4c56352a2355443"] =
                              "40f85bf64e662a9fad385d4ae4c56352a2355443";
            }
            // This id is added for every version, after the version-specific one.
            needfiles["f30d6ef41c65177e0d949cbbefa7e114bb39a212"] =
                         "f30d6ef41c65177e0d949cbbefa7e114bb39a212";
        }
        /// <summary>
        /// Static fields are initialized before any constructor runs, so this dictionary is already
        /// non-null when it is passed to the base, even though it is declared below the
        /// constructor.
        /// </summary>
        static Dictionary<string, string> dbfiles = new Dictionary<string, string>();
    }
}

/*
 * Sets up a backup handler with one needed file id and one included device directory, and passes
 * the NeedFiles completion mode to the base.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using ZALRELIN.Configuration;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    internal class BlockedCallListBackupHandler : BackupHandler
    {
        /// <summary>
        /// The file id maps to itself, in the same key-equals-value form the needed-file tables
        /// use.
        /// </summary>
        static Dictionary<string, string> dbfiles = new Dictionary<string, string>
        {
                 {
                    "87e0d90ff42cd4c7453134571403103fb97af437",
                    "87e0d90ff42cd4c7453134571403103fb97af437"

                }
        };
        /// <summary>
        /// The directory is given with an empty value.
        /// </summary>
        static Dictionary<string, string> dbincludedirs = new Dictionary<string, string>
        {
                 {
                    "/var/mobile/Library/Preferences/",
                    ""

                }
        };
        private AMDevice device;
        public BlockedCallListBackupHandler(AMDevice device)
            : base(dbfiles, dbincludedirs, CompleteWhith.NeedFiles)
        {
            this.device = device;
        }
    }
}

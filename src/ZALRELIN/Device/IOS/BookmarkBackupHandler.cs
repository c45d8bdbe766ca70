using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Names the database files needed from a backup and the Safari directory to include.
    /// Completion waits for the needed files.
    /// </summary>
    class BookmarkBackupHandler : BackupHandler
    {
        private AMDevice device;

        public BookmarkBackupHandler(AMDevice device)
            : base(GetDBFiles(device),
            dbincludedirs,
            CompleteWhith.NeedFiles)
        {
            this.device = device;
        }

        private static Dictionary<string, string> GetDBFiles(AMDevice device)
        {
            Dictionary<string, string> list = new Dictionary<string, string>();

            list.Add("d1381cd5b8ec0681a5758583279c4276468c2c62", "d1381cd5b8ec0681a5758583279c4276468c2c62");
            // The second file is requested only on devices with major version below 5.
            if (device.Info.ProductVersion.Major < 5)
            {
                list.Add("1de2bb2050eb7146bf5296cdd4927ffd489f4a13", "1de2bb2050eb7146bf5296cdd4927ffd489f4a13");
            }
            return list;
        }
        static Dictionary<string, string> dbincludedirs = new Dictionary<string, string>
                {
                    { "/var/mobile/Library/Safari/", "" }
                };
    }
}

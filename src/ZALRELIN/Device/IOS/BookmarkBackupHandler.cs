/*
 * Sets up a backup handler for Safari bookmarks. The constructor passes the base class three
 * things: a map of backup file keys chosen by the device's iOS major version, the Safari library
 * directory as an included directory, and the NeedFiles completion mode. Each key in the map
 * points to itself.
 */
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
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
            // Devices below major version 5 get a second file key, so an iOS 4 device yields two
            // entries and an iOS 5 or later device yields one.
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

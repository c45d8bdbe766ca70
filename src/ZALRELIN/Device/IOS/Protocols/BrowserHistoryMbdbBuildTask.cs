/*
 * Records Safari browsing history into a built backup, choosing the layout by the device's major
 * version. Version 8 or later uses the mobilesafari app domain with History.db plus its -shm and
 * -wal companions; version 7 uses the same domain with History.plist; older devices use HomeDomain
 * with History.plist. Each branch records the directory chain root, Library, Library/Safari before
 * the file, and OnWork always reports success.
 */
using System;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device;
using System.IO;
namespace ZALRELIN.Device.IOS.Protocols
{
    internal class BrowserHistoryMbdbBuildTask : MbdbBuildTask
    {
        public BrowserHistoryMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, SyncCompletedHandler completed, object userState)
            : base(device, localsource, storage, completed, userState)
        {
        }

        protected override bool OnWork(object workUserState)
        {
            UpdateDbRecord();
            return true;
        }

        private void UpdateDbRecord()
        {
            if (device.BaseDevice.Info.ProductVersion.Major >= 8)
            {
                var appDomain = "AppDomain-com.apple.mobilesafari";

                // In this branch every directory and file is BackupThisDeviceOnly except the
                // domain root, which is given a mode but no protection class.
                base.AddDirRecord(appDomain, string.Empty, Mode: 0x41ED);
                base.AddDirRecord(appDomain, "Library", Protection: MbdbProtectionClass.BackupThisDeviceOnly, Mode: 0x41ED);
                //History DIR
                base.AddDirRecord(appDomain, "Library/Safari", Protection: MbdbProtectionClass.BackupThisDeviceOnly, Mode: 0x41ED);

                //History.db
                var fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(appDomain, "Library/Safari/History.db"));
                AddFileRecord(appDomain, "Library/Safari/History.db", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);

                fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(appDomain, "Library/Safari/History.db") + "-shm");
                // A missing companion has a helper consumer opened and disposed on it and is
                // refreshed, so the record below reflects the file as it is afterwards.
                if (!fInfo.Exists)
                {
                    using (IFileConsumerHelper.Create(fInfo)) ;
                    fInfo.Refresh();
                }
                AddFileRecord(appDomain, "Library/Safari/History.db-shm", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);

                fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(appDomain, "Library/Safari/History.db") + "-wal");
                if (!fInfo.Exists)
                {
                    using (IFileConsumerHelper.Create(fInfo)) ;
                    fInfo.Refresh();
                }
                AddFileRecord(appDomain, "Library/Safari/History.db-wal", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);
            }
            else if (device.BaseDevice.Info.ProductVersion.Major >= 7)
            {
                var appDomain = "AppDomain-com.apple.mobilesafari";

                base.AddDirRecord(appDomain, string.Empty, Mode: 0x41ED);
                base.AddDirRecord(appDomain, "Library", Mode: 0x41ED);
                //History DIR
                base.AddDirRecord(appDomain, "Library/Safari", Protection: MbdbProtectionClass.Protected, Mode: 0x41ED);

                // Version 7 records History.plist as Protected, while the older HomeDomain branch
                // below records the same file as BackupThisDeviceOnly; neither records -shm or
                // -wal companions.
                var fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(appDomain, "Library/Safari/History.plist"));
                AddFileRecord(appDomain, "Library/Safari/History.plist", fInfo, MbdbProtectionClass.Protected);
            }
            else
            {
                var homeDomain = "HomeDomain";

                // Here the root and Library directories are recorded with no protection or mode
                // arguments.
                base.AddDirRecord(homeDomain, string.Empty);
                base.AddDirRecord(homeDomain, "Library");
                //History DIR
                base.AddDirRecord(homeDomain, "Library/Safari", Protection: MbdbProtectionClass.Protected, Mode: 0x41C0);

                var fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(homeDomain, "Library/Safari/History.plist"));
                AddFileRecord(homeDomain, "Library/Safari/History.plist", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);
            }
        }
    }
}

/*
 * Records the call history database into a built backup, with the layout chosen by the device's
 * major version, read once in the constructor. Version 8 or later places CallHistory.storedata and
 * its -shm and -wal companions under HomeDomain Library/CallHistoryDB; earlier versions place
 * call_history.db under WirelessDomain Library/CallHistory, adding companions only from version 5.
 * Unlike the other builders, local copies are found by a fixed file ID rather than by domain and
 * path. OnWork always reports success.
 */
using ZALRELIN.Device.IOS;
using ZALRELIN.Device;
using System.IO;
namespace ZALRELIN.Device.IOS.Protocols
{
    internal class CallLogMbdbBuildTask : MbdbBuildTask
    {
        private bool isIOS8;
        private bool isIOS5;
        public CallLogMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, SyncCompletedHandler completed, object userState)
            : base(device, localsource, storage, completed, userState)
        {
            // Both flags are read once here, so the layout is fixed for the task's lifetime; a
            // version 8 device has both set, and isIOS5 is consulted only in the pre-8 branch.
            this.isIOS8 = device.BaseDevice.Info.ProductVersion.Major >= 8;
            this.isIOS5 = device.BaseDevice.Info.ProductVersion.Major >= 5;
        }

        protected override bool OnWork(object workUserState)
        {
            UpdateCallLogDbRecord();
            return true;
        }

        private void UpdateCallLogDbRecord()
        {
            if (isIOS8)
            {
                var homeDomain = "HomeDomain";
                base.AddDirRecord(homeDomain, string.Empty);
                base.AddDirRecord(homeDomain, "Library");
                base.AddDirRecord(homeDomain, "Library/CallHistoryDB", Protection: MbdbProtectionClass.Protected, Mode: 0x41C0);

                // The local file is looked up by a fixed file ID passed straight to
                // GetBackupFilePath, and its companions by that path plus -shm or -wal.
                var fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath("5a4935c78a5255723f707230a451d79c540d2741"));
                AddFileRecord(homeDomain, "Library/CallHistoryDB/CallHistory.storedata", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);

                fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath("5a4935c78a5255723f707230a451d79c540d2741") + "-shm");
                // A missing companion has a helper consumer opened and disposed on it, then is
                // refreshed before its record is added.
                if (!fInfo.Exists)
                {
                    using (IFileConsumerHelper.Create(fInfo)) ;
                    fInfo.Refresh();
                }
                AddFileRecord(homeDomain, "Library/CallHistoryDB/CallHistory.storedata-shm", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);

                fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath("5a4935c78a5255723f707230a451d79c540d2741") + "-wal");
                if (!fInfo.Exists)
                {
                    using (IFileConsumerHelper.Create(fInfo)) ;
                    fInfo.Refresh();
                }
                AddFileRecord(homeDomain, "Library/CallHistoryDB/CallHistory.storedata-wal", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);
            }
            else
            {
                var wirelessDomain = "WirelessDomain";
                // In this layout a protection class is set on the domain root only; Library and
                // Library/CallHistory get just a mode.
                base.AddDirRecord(wirelessDomain, string.Empty, Protection: MbdbProtectionClass.Protected, Mode: 0x41ED);
                base.AddDirRecord(wirelessDomain, "Library", Mode: 0x41ED);
                //wirelessDomain DIR
                base.AddDirRecord(wirelessDomain, "Library/CallHistory", Mode: 0x41ED);

                //call_history.db
                var fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath("2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca"));
                AddFileRecord(wirelessDomain, "Library/CallHistory/call_history.db", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);

                // Versions 5 to 7 also get the companion records, while earlier ones record the
                // database alone. Example: major 4 yields one file record, major 6 yields three.
                if (isIOS5)
                {
                    fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath("2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca") + "-shm");
                    if (!fInfo.Exists)
                    {
                        using (IFileConsumerHelper.Create(fInfo)) ;
                        fInfo.Refresh();
                    }
                    AddFileRecord(wirelessDomain, "Library/CallHistory/call_history.db-shm", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);

                    fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath("2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca") + "-wal");
                    if (!fInfo.Exists)
                    {
                        using (IFileConsumerHelper.Create(fInfo)) ;
                        fInfo.Refresh();
                    }
                    AddFileRecord(wirelessDomain, "Library/CallHistory/call_history.db-wal", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);
                }
            }
        }
    }
}

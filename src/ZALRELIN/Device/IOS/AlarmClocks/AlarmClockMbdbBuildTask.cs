/*
 * Writes backup manifest records for the alarm-clock settings so they can be restored to the
 * device. OnWork only calls UpdateAlarmClockDbRecord and always returns true. Records go through
 * the MbdbBuildTask helpers AddDirRecord and AddFileRecord, with files read from localsource.
 * Which preference file and which app-state store get recorded depends on the OS version captured
 * in the constructor.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using System;
using System.IO;

namespace ZALRELIN.Device.IOS.AlarmClocks
{
	class AlarmClockMbdbBuildTask : MbdbBuildTask
	{
		/// <summary>
		/// Taken once from the device at construction; every branch test in
		/// UpdateAlarmClockDbRecord reads this copy.
		/// </summary>
		private System.Version version;
		public AlarmClockMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, SyncCompletedHandler completed, object userState)
			: base(device, localsource, storage, completed, userState)
		{
			this.version = device.BaseDevice.Info.ProductVersion;
		}

		protected override bool OnWork(object workUserState)
		{
			UpdateAlarmClockDbRecord();
			return true;
		}

		private void UpdateAlarmClockDbRecord()
		{
			string domain = "HomeDomain";
			// Directory records run from the domain root down to Library/Preferences, ahead of any
			// file inside them.
			base.AddDirRecord(domain, string.Empty, null, MbdbProtectionClass.Unspecified, 0x41C9);
			base.AddDirRecord(domain, "Library", null, MbdbProtectionClass.Unspecified, 0x41C9);
			base.AddDirRecord(domain, "Library/Preferences", null, MbdbProtectionClass.None, 0x41C0);

            IMutableFileInfo file;
            // From version 12 on, only the mobiletimerd plist is recorded and no app-state store
            // follows. If that plist is absent, the method ends with just the three directory
            // records.
            if (version.Major >= 12)
            {
                file = this.localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/Preferences/com.apple.mobiletimerd.plist"));
                if (file.Exists)
                {
                    this.AddFileRecord(domain, "Library/Preferences/com.apple.mobiletimerd.plist", file, MbdbProtectionClass.None, true, 0x8180);
                    return;
                }
            }
            else
            {
                // Below 12, the mobiletimer plist is recorded only if it exists in localsource,
                // and the app-state store below is handled either way.
                file = this.localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/Preferences/com.apple.mobiletimer.plist"));
                if (file.Exists)
                {
                    this.AddFileRecord(domain, "Library/Preferences/com.apple.mobiletimer.plist", file, MbdbProtectionClass.None, true, 0x8180);
                }

                // The app-state store differs by version: 9.3.0 and later use
                // FrontBoard/applicationState.db, other 9.x use FrontBoard/applicationState.plist,
                // 7 and 8 use BackBoard, and earlier versions use SpringBoard. Its directory
                // record is added even when the file is missing.
                if (version >= new System.Version(9, 3, 0))
                {
                    base.AddDirRecord(domain, "Library/FrontBoard", null, MbdbProtectionClass.None, 0x41C0);
                    file = this.localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/FrontBoard/applicationState.db"));
                    if (file.Exists)
                    {
                        this.AddFileRecord(domain, "Library/FrontBoard/applicationState.db", file, MbdbProtectionClass.None, true, 0x81a4);
                        // The -shm and -wal companions of the SQLite store are recorded as well. A
                        // missing companion is first created empty and refreshed, so AddFileRecord
                        // sees an existing zero-length file.
                        file = this.localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/FrontBoard/applicationState.db") + "-shm");
                        if (!file.Exists)
                        {
                            using (Stream stream = IFileConsumerHelper.Create(file))
                            {
                            }
                            file.Refresh();
                        }
                        this.AddFileRecord(domain, "Library/FrontBoard/applicationState.db-shm", file, MbdbProtectionClass.None, true, 0x81a4);
                        file = this.localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/FrontBoard/applicationState.db") + "-wal");
                        if (!file.Exists)
                        {
                            using (Stream stream = IFileConsumerHelper.Create(file))
                            {
                            }
                            file.Refresh();
                        }
                        this.AddFileRecord(domain, "Library/FrontBoard/applicationState.db-wal", file, MbdbProtectionClass.None, true, 0x81a4);
                        return;
                    }
                }
                else if (version.Major >= 9)
                {
                    base.AddDirRecord(domain, "Library/FrontBoard", null, MbdbProtectionClass.None, 0x41C0);
                    file = this.localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/FrontBoard/applicationState.plist"));
                    if (file.Exists)
                    {
                        this.AddFileRecord(domain, "Library/FrontBoard/applicationState.plist", file, MbdbProtectionClass.None, true, 0x81A4);
                        return;
                    }
                }
                else if (version.Major >= 7)
                {
                    base.AddDirRecord(domain, "Library/BackBoard", null, MbdbProtectionClass.None, 0x41C0);
                    file = this.localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/BackBoard/applicationState.plist"));
                    if (file.Exists)
                    {
                        this.AddFileRecord(domain, "Library/BackBoard/applicationState.plist", file, MbdbProtectionClass.None, true, 0x81A4);
                        return;
                    }
                }
                else
                {
                    // The SpringBoard file name here is all lowercase, unlike the names used for
                    // the later versions.
                    base.AddDirRecord(domain, "Library/SpringBoard", null, MbdbProtectionClass.None, 0x41C0);
                    file = this.localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/SpringBoard/applicationstate.plist"));
                    if (file.Exists)
                    {
                        this.AddFileRecord(domain, "Library/SpringBoard/applicationstate.plist", file, MbdbProtectionClass.None, true, 0x81A4);
                    }
                }
            }
        }
	}
}

/*
 * Copies a device's voice-recording database and related files from the device sandbox to a
 * per-device folder on the host, so DOF can read them locally. The constructor fixes the host
 * paths. DoWork holds the provider's sync-state lock and a device session for the whole copy. It
 * copies the CDB file first, then the main database, then two optional companion files, checking
 * for cancellation between steps. RecordBookDatabase then opens the copied database.
 */
using System;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;


namespace ZALRELIN.Device.IOS
{
	class BOF: ITK
	{
        public const string RecordDirRelativePath = "Recordings/";
        public const string RecordDbFileName = "Recordings.db";
        private const string RecordDbWalFileName = RecordDbFileName + "-wal";
        private const string RecordDbShmFileName = RecordDbFileName + "-shm";
        private const string ITunesCDBFilePath = "/iTunes_Control/iTunes/" + ITunesCDB;
        private const string ITunesCDB = "iTunesCDB";
        public const string RecordDbFileRelativePath = RecordDirRelativePath + RecordDbFileName;
        private const string RecordDbWalFileRelativePath = RecordDirRelativePath + RecordDbWalFileName;
        private const string RecordDbShmFileRelativePath = RecordDirRelativePath + RecordDbShmFileName;
        
		SRF m_provider;
        string m_hostRootPath;
        string m_hostDbFilePath;
        string m_hostCDBFilePath;

		public BOF(SRF provider, bool remove, SyncCompletedHandler eventHandler, object state):
			base(eventHandler, state)
		{
			m_provider = provider;
            NYF context = provider.Context;
            XYE d = context.VirtualDir;

            // The path is HVF.Default, then the device id, then a fixed folder; DOF's
            // single-argument constructor builds the same folder, so both point at the same copied
            // database.
            m_hostRootPath = Path.Combine(HVF.Default, Path.Combine(d.DeviceId, VZF.I(20700)));
            m_hostDbFilePath = Path.Combine(m_hostRootPath, VZF.I(23677));
        	m_hostCDBFilePath = Path.Combine(m_hostRootPath, VZF.I(20711));
		}

        protected override bool DoWork(object owner)
        {
        	NYF context = m_provider.Context;
        	XYE d = context.VirtualDir;
        	
        	try
        	{
        		// The lock and the session are released in finally, so they are undone on every
        		// exit path, including the early return true and exceptions.
        		m_provider.LockSyncState();
	        	d.BeginSession(AMDeviceResKey.Session);
	        	OYE conn = d.Sandbox;
	        	
	        	VPK.Write(VZF.I(23218), UPK.Info);
	        	base.Progress = 4;
	       		string hostWalFilePath = Path.Combine(m_hostRootPath, VZF.I(23273));
	       		string hostShmFilePath = Path.Combine(m_hostRootPath, VZF.I(23308));
	        	
	       		bool ret0 = base.WaitFor(conn.CopyFileTo(VZF.I(20535), m_hostCDBFilePath, null, WZF.Empty));

	       		if(!this.IsCanceled)
	       		{
                    if (base.WaitFor(conn.CopyFileTo(VZF.I(23343), m_hostDbFilePath, null, WZF.Empty)))//iTunesCDB 比record.db先传
                    {
                        base.CheckCanceled();
                        if (!this.IsCanceled)
                        {
                            // A companion file that is missing on the device counts as success;
                            // only a file that is present and fails to copy stops the chain.
                            if (!conn.FileExists(VZF.I(23392)) || base.WaitFor(conn.CopyFileTo(VZF.I(23392), hostWalFilePath, null, WZF.Empty)))
                            {
                                base.CheckCanceled();
                                if (!this.IsCanceled)
                                {
                                    if (!conn.FileExists(VZF.I(23449)) || base.WaitFor(conn.CopyFileTo(VZF.I(23449), hostShmFilePath, null, WZF.Empty)))
                                    {
                                        base.CheckCanceled();
                                        VPK.Write(VZF.I(23506), UPK.Info);
                                        return true;
                                    }
                                }
                            }
                        }
                    }
	       		}
	       		
                // Reached when a copy failed or was cancelled. The error message is set only if
                // the run was not cancelled and the connection still works, and the host folder is
                // created first if it is missing.
                if(!this.IsCanceled && conn.IsAvailable)
                {
                	if(!Directory.Exists(m_hostRootPath))
                	{
                	    DirectoryInfo di = Directory.CreateDirectory(m_hostRootPath);
                	}
                	
                	((KTK)this).ErrorMessage = VZF.I(23557);
                	return false;
                }
        	}
            finally
            {
            	d.EndSession(AMDeviceResKey.Session);
            	m_provider.UnlockSyncState();
            	VPK.Write(VZF.I(23506), UPK.Info);
            }
            // When the run was cancelled or the connection dropped, the result depends only on
            // whether a database file already exists on the host, which may come from an earlier
            // copy.
            return File.Exists(m_hostDbFilePath);
        }

        public string HostDbFilePath
        {
            get
            {
                return m_hostDbFilePath;
            }
        }

        public DOF RecordBookDatabase
        {
            get
            {
            	XYE d = m_provider.Context.VirtualDir;
                int ver = d.DeviceInfo.Version.Major;
                // Supported only for major version 5 or later; for example, a 4.x device throws
                // NotSupportedException with 4 formatted into the message.
                if(ver >= 5)
                {
                    return new DOF(d, m_hostDbFilePath);
                }
                else
                {
                    throw new NotSupportedException(string.Format(VZF.I(23610), ver));
                }
            }
        }
	}
}

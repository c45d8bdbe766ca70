using System.Collections.Generic;

namespace ZALRELIN.Device.IOS.FileSystems
{
    /// <summary>
    /// The backup of one device as it is browsed and edited: its domains (directories), the
    /// device paths of the files the backup holds, and whether a restore puts everything back.
    /// </summary>
    internal class MobileBackupSession
    {
        private readonly AMDeviceImp device;
        private readonly BackupDomainCollection domains;
        private IList<string> filePaths;

        public MobileBackupSession(AMDeviceImp device)
        {
            this.device = device;
            domains = new BackupDomainCollection(this);
        }

        public AMDeviceImp Device
        {
            get { return device; }
        }

        /// <summary>The directories of the backup; its SyncRoot serializes database fetches.</summary>
        public BackupDomainCollection Domains
        {
            get { return domains; }
        }

        /// <summary>The device paths of the backed-up files; null until known.</summary>
        public IList<string> FilePaths
        {
            get { return filePaths; }
            set { filePaths = value; }
        }

        /// <summary>
        /// True: a restore removes every known device path instead of uploading the added files.
        /// </summary>
        public bool RestoreAll { get; set; }
    }
}

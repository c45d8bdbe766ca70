/*
 * Produces backup manifest records for restoring voicemail. First come the voicemail database and
 * its SQLite companions, then one record per voicemail audio file handed to the constructor.
 * OnWork runs the two steps in that order and always returns true. Database files are read from
 * localsource, and audio files from each voicemail's own local path.
 */
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device.IOS.Protocols
{
    class VoicemailMbdbBuildTask : MbdbBuildTask
    {
        private IList<Voicemail> voicemails;
        public VoicemailMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, IList<Voicemail> files, SyncCompletedHandler completed, object userState)
            : base(device, localsource, storage, completed, userState)
        {
            voicemails = files;
        }

        protected override bool OnWork(object workUserState)
        {
            this.UpdateVoicemailDbRecord();
            this.UpdateVoicemailFilesRecord();
            return true;
        }
        private void UpdateVoicemailDbRecord()
        {
            var domain = "HomeDomain";
            AddDirRecord(domain, string.Empty, null, MbdbProtectionClass.Unspecified, 0x41C9);
            AddDirRecord(domain, "Library", null, MbdbProtectionClass.Unspecified, 0x41C9);
            // Directories are recorded from the domain root down to Library/Voicemail, before the
            // files inside it.
            AddDirRecord(domain, "Library/Voicemail", null, MbdbProtectionClass.None, 0x41C0);

            IMutableFileInfo file = this.localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/Voicemail/voicemail.db"));
            AddFileRecord(domain, "Library/Voicemail/voicemail.db", file, MbdbProtectionClass.CompleteUntilFirstUserAuthentication, true, 0x81a4);

            // A missing -shm or -wal file is created empty and refreshed, so each companion still
            // gets a record, with the same protection class as the database.
            file = this.localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/Voicemail/voicemail.db") + "-shm");
            if (!file.Exists)
            {
                using (Stream stream = IFileConsumerHelper.Create(file))
                {
                }
                file.Refresh();
            }
            AddFileRecord(domain, "Library/Voicemail/voicemail.db-shm", file, MbdbProtectionClass.CompleteUntilFirstUserAuthentication, true, 0x81a4);

            file = this.localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/Voicemail/voicemail.db") + "-wal");
            if (!file.Exists)
            {
                using (Stream stream = IFileConsumerHelper.Create(file))
                {
                }
                file.Refresh();
            }
            AddFileRecord(domain, "Library/Voicemail/voicemail.db-wal", file, MbdbProtectionClass.CompleteUntilFirstUserAuthentication, true, 0x81a4);
        }
        private void UpdateVoicemailFilesRecord()
        {
            // A null list only skips the audio records; the database records are already written.
            if (voicemails != null)
            {
                var domain = "HomeDomain";
                foreach (var voicemail in voicemails)
                {
                    var localpath = voicemail.GetLocalPath(false);
                    // Voicemails without a local path, or whose file is not on disk, are left out.
                    if (!string.IsNullOrEmpty(localpath))
                    {
                        var localFile = new MutableFileInfo(localpath);
                        if (localFile.Exists)
                        {
                            // The device path is built from Id and Extension: Id 7 with Extension
                            // amr gives Library/Voicemail/7.amr.
                            AddFileRecord(domain, string.Format("Library/Voicemail/{0}.{1}", voicemail.Id, voicemail.Extension), localFile, MbdbProtectionClass.CompleteUntilFirstUserAuthentication, true, 0x81a4);
                        }
                    }
                }
            }
        }
    }
}

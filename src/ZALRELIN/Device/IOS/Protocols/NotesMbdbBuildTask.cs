/*
 * Records Notes data into a built backup under the notes group app domain: first NoteStore.sqlite
 * with its -shm and -wal companions, then each attachment the caller supplied. Attachment paths
 * are cleaned, their parent directories recorded before the file, and every file record points at
 * the attachment's local copy. OnWork always reports success.
 */
using System;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device;
using System.IO;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS.Protocols
{
    internal class NotesMbdbBuildTask : MbdbBuildTask
    {
        private List<NoteAttachment> allAttachs;

        public NotesMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, List<NoteAttachment> allAttachs, SyncCompletedHandler completed, object userState)
            : base(device, localsource, storage, completed, userState)
        {
            this.allAttachs = allAttachs;
        }

        protected override bool OnWork(object workUserState)
        {
            UpdateNotesDbRecord();
            AddNotesAttachmentFilesRecord();
            return true;
        }

        private void UpdateNotesDbRecord()
        {
            var domain = "AppDomainGroup-group.com.apple.notes";
            base.AddDirRecord(domain, string.Empty, Mode: 0x41ED);

            var fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "NoteStore.sqlite"));
            AddFileRecord(domain, "NoteStore.sqlite", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);
            
            // A missing companion has a helper consumer opened and disposed on it and is
            // refreshed, so its record reflects the file afterwards.
            fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain,"NoteStore.sqlite") + "-shm");
            if (!fInfo.Exists)
            {
                using (IFileConsumerHelper.Create(fInfo)) ;
                fInfo.Refresh();
            }
            AddFileRecord(domain, "NoteStore.sqlite-shm", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);

            fInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "NoteStore.sqlite") + "-wal");
            if (!fInfo.Exists)
            {
                using (IFileConsumerHelper.Create(fInfo)) ;
                fInfo.Refresh();
            }
            AddFileRecord(domain, "NoteStore.sqlite-wal", fInfo, MbdbProtectionClass.BackupThisDeviceOnly);
        }

        private static Dictionary<string, string> attachDomainPaths = new Dictionary<string, string>() { 
            {"Previews/","UserDatabases/Notes/Previews"},
            {"Media/","UserDatabases/Notes/Media"}
        };

        private void AddNotesAttachmentFilesRecord()
        {
            var domain = "AppDomainGroup-group.com.apple.notes";
            base.AddDirRecord(domain, string.Empty, Mode: 0x41ED);
            // Media and Previews directory records are added only when at least one attachment
            // exists; a null or empty list records just the domain root.
            if (allAttachs != null && allAttachs.Count > 0)
            {
                base.AddDirRecord(domain, "Media", Protection: MbdbProtectionClass.None, Mode: 0x41ED);
                base.AddDirRecord(domain, "Previews", Protection: MbdbProtectionClass.None, Mode: 0x41ED);

                var domainPathAdded = new Dictionary<string, string>();
                foreach (var item in allAttachs)
                {
                    var path = item.Path;
                    var localPath = item.LocalPath;

                    // Attachments lacking either the device path or a local copy are skipped
                    // without any record.
                    if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(localPath))
                    {
                        continue;
                    }

                    // Invalid path characters become spaces, and the directory part is normalised
                    // to forward slashes. Example: "Media/x/a.jpg" gives dir "Media/x"; a bare
                    // "a.jpg" gives an empty dir and no directory record.
                    var replacedPath = PathUtils.ReplacePathInvalidChars(path, ' ');
                    //add dirs first
                    var dir = Path.GetDirectoryName(replacedPath).Replace('\\', '/');
                    // domainPathAdded is checked here and handed to AddDir, so a directory shared
                    // by several attachments is requested only while it is absent from that map.
                    if (!string.IsNullOrEmpty(dir) && !domainPathAdded.ContainsKey(dir))
                    {
                        if (!string.IsNullOrEmpty(domain))
                        {
                            AddDir(domain, dir, domainPathAdded);
                        }
                    }
                    // Attachment records pass false as the fifth argument, unlike the database
                    // files above, which use the default.
                    AddFileRecord(domain, replacedPath, localsource.GetFile(localPath), MbdbProtectionClass.BackupThisDeviceOnly, false);
                }
            }
        }
    }
}

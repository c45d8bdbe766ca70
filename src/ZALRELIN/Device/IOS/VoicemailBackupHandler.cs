/*
 * Drives a voicemail backup. It registers one database file and the voicemail directory with the
 * base handler, and during incremental checks it also accepts HomeDomain files under
 * Library/Voicemail/. When the voicemail database arrives, it reads the attachment paths from it,
 * maps them to backup file IDs and counts the ones already backed up. Once every database file and
 * every needed attachment has been backed up, it raises the needed-files-finished event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using PathUtils = System.IO.PathUtils;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 留言备份处理器
    /// </summary>
    class VoicemailBackupHandler : BackupHandler
    {
        IOS.Protocols.AMDevice device;
        const string VoicemailDBFileId = "992df473bbb9e132f4b3b6e4d33f72171e97bc7a";
        static Dictionary<string, string> dbfiles = new Dictionary<string, string>() { { VoicemailDBFileId, VoicemailDBFileId } };
        static Dictionary<string, string> dbincludedirs = new Dictionary<string, string>() { { "/var/mobile/Library/Voicemail/", "" } };
        /// <summary>
        /// Holds every backed-up file ID, so attachments that arrive before the database can still
        /// be counted once the needed set is known.
        /// </summary>
        List<string> attachmentFileIds = new List<string>();

        static Dictionary<string, string> attachDomainPaths = new Dictionary<string, string>() { { "Library/Voicemail/", "" } };

        /// <summary>
        /// Maps backup file ID to device path; it stays null until the database has been read.
        /// </summary>
        private Dictionary<string, string> needAttachmentFiles;
        private int backupedAttachmentCount;

        public VoicemailBackupHandler(IOS.Protocols.AMDevice device)
            :base(dbfiles,dbincludedirs,BackupHandler.CompleteWhith.NeedFiles)
        {
            this.device = device;
        }

        public override void OnAfterBackupFile(BackupFileEventArgs e)
        {
            base.OnAfterBackupFile(e);
            // Once the needed set exists, each matching ID is counted at once; before that, IDs
            // are only recorded and matched later in LoadNotesAttachments.
            if (this.needAttachmentFiles !=null)
            {
                if (needAttachmentFiles.ContainsKey(e.FileID))
                {
                    backupedAttachmentCount++;
                }

                this.attachmentFileIds.Add(e.FileID);
            }
            else
            {
                attachmentFileIds.Add(e.FileID);
            }            

            if (string.Equals(e.FileID, VoicemailDBFileId, StringComparison.OrdinalIgnoreCase))
            {
                LoadNotesAttachments(e.FileInfo);
            }

            // Requires all database files, a built needed set and a full attachment count; for
            // example, 3 needed attachments finish at a count of 3, and a database with none
            // finishes as soon as the database itself is backed up.
            if (backupeddbFilesCount >= dbfiles.Count && needAttachmentFiles != null && backupedAttachmentCount >= needAttachmentFiles.Count)
            {
                //备份完成
                OnNeedFilesFinished(new BackupedFilesEventArgs(backupedfiles));
            }
        }

        public override bool OnCheckIncBackupFile(MBFileRecord fileRecord)
        {
            // The base handler decides first, and only records it rejects are tested against the
            // attachment paths.
            bool ok = base.OnCheckIncBackupFile(fileRecord);
            if (!ok)
            {
                string key = fileRecord.Key;
                string domain = fileRecord.Domain;
                string path = fileRecord.Path;

                try
                {
                    if (!string.IsNullOrEmpty(path)
                        && string.Equals(domain, "HomeDomain"))
                    {
                        foreach (KeyValuePair<string, string> kv in attachDomainPaths)
                        {
                            if (path.StartsWith(kv.Key, StringComparison.OrdinalIgnoreCase))
                            {
                                ok = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any error while matching is logged and the record is rejected.
                    Loger.Write(ex);
                    ok = false;
                }
            }

            return ok;
        }

        private void LoadNotesAttachments(IFileInfo fileInfo)
        {
            try
            {
                using (var db = new VoicemailDBForBackup(fileInfo, device.Info.ProductVersion))
                {
                    IList<string> paths = db.GetAllAttachmentFileFullNameList();
                    this.needAttachmentFiles = new Dictionary<string, string>();

                    foreach (string path in paths)
                    {
                        // The ID is derived from HomeDomain plus the path, the same form compared
                        // against e.FileID; duplicate paths collapse into one key.
                        string fileID = BackupService.GetBackupFileId("HomeDomain", path);
                        string key = fileID;
                        string value = path;
                        needAttachmentFiles[key] = value;
                    }
                    if (needAttachmentFiles.Count > 0)
                    {
                        // Counts the attachments that were backed up before the database was read,
                        // so an early arrival is not missed.
                        foreach (string fileId in this.attachmentFileIds)
                        {
                            if (needAttachmentFiles.ContainsKey(fileId))
                            {
                                this.backupedAttachmentCount++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown.
                Loger.Write(ex);
            }
        }
    }
}

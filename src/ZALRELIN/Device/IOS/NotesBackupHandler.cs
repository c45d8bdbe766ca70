/*
 * Backs up the Notes database and, for the group-container layout, the attachment files that
 * database refers to. The constructor chooses one needed database by the device's major OS
 * version. While files stream in, OnCheckBackupFile learns the shared app-group folder name from
 * file paths, and the Notes9AppSandboxName setter registers that folder's Media, Previews and
 * FallbackImages directories. When the newer database file arrives, LoadNotesAttachments reads its
 * attachment names, converts each to a backup file id, and counts the ids already seen. The
 * finished event is raised once the database count and the attachment count reach their targets.
 * Incremental checks take group-domain attachments not yet in storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class NotesBackupHandler : BackupHandler
    {
        /// <summary>
        /// OnAfterBackupFile compares this id case-insensitively, but OnCheckBackupFile compares it
        /// with ordinal equality.
        /// </summary>
        const string Notes9FilesID = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
        internal const string Notes9AppDomain = "AppDomainGroup-group.com.apple.notes";
        internal static readonly string Notes9RootPath = @"/var/mobile/Applications/group.com.apple.notes/";
        const string Notes9AppSandboxRoot = @"/var/mobile/Containers/Shared/AppGroup/";

        private AMDevice device;
        private int backupedAttachmentCount;
        /// <summary>
        /// Setting this through Notes9AppSandboxName also adds the folder's include directories.
        /// </summary>
        private string notes9AppSandboxName = string.Empty;

        /// <summary>
        /// needAttachmentFiles maps a backup file id to the attachment's relative name, and
        /// LoadNotesAttachments replaces it. attachmentFileIds records every file id passed to
        /// OnAfterBackupFile, so attachments that arrive before the database can be counted later.
        /// </summary>
        Dictionary<string, string> needAttachmentFiles = new Dictionary<string, string>();
        List<string> attachmentFileIds = new List<string>();

        private readonly static Dictionary<string, string> dbfiles = new Dictionary<string, string>{
            {"ca3bc056d4da0bbf88b5fb3be254f3b7147e639c", "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c"},
            {Notes9FilesID, "4f98687d8ab0d6d1a371110e6b7300f6e465bef2"}
        };
        private readonly static Dictionary<string, string> dbincludedirs = new Dictionary<string, string> {
            {@"/var/mobile/Library/Notes/", "Notes/"},
            {Notes9RootPath, "Notes/"}
        };

        /// <summary>
        /// These map a path prefix inside the Notes group domain to the storage folder that
        /// incremental checks look in.
        /// </summary>
        private readonly static Dictionary<string, string> attachDomainPaths = new Dictionary<string, string>{
            {"Previews/", @"Notes/Previews"},
            {"Media/", @"Notes/Media"},
            {@"FallbackImages/", @"Notes/FallbackImages"},
        };

        public NotesBackupHandler(AMDevice device)
            : base(dbfiles, dbincludedirs, CompleteWhith.Custom)
        {
            this.device = device;

            attachmentFileIds = new List<string>();

            // Only one database is listed as needed. Major version 9 or later gets the
            // group-container database, and older versions get the other entry.
            if (device.Info.ProductVersion.Major >= 9)
            {
                needfiles[Notes9FilesID] = "Notes/4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
            }
            else
            {
                needfiles["ca3bc056d4da0bbf88b5fb3be254f3b7147e639c"] = "Notes/ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
            }
        }
        public override void OnAfterBackupFile(BackupFileEventArgs e)
        {
            base.OnAfterBackupFile(e);

            // Every id is also recorded, so ids seen before LoadNotesAttachments are counted there
            // against the fresh list.
            if (needAttachmentFiles != null)
            {
                if (needAttachmentFiles.ContainsKey(e.FileID))
                {
                    backupedAttachmentCount++;
                }
                attachmentFileIds.Add(e.FileID);
            }
            else
            {
                attachmentFileIds.Add(e.FileID);
            }

            if (string.Equals(e.FileID, Notes9FilesID, StringComparison.OrdinalIgnoreCase))
            {
                LoadNotesAttachments(e.FileInfo);
            }

            // Both conditions must hold. Until LoadNotesAttachments has run and filled
            // needAttachmentFiles, the attachment target is the count of whatever dictionary is
            // present at that moment.
            if (backupeddbFilesCount >= dbfiles.Count
                && needAttachmentFiles != null && backupedAttachmentCount >= needAttachmentFiles.Count)
            {
                OnNeedFilesFinished(new BackupedFilesEventArgs(backupedfiles));
            }
        }
        public override void OnCheckBackupFile(BackupFileEventArgs e)
        {
            if (e.FileID == Notes9FilesID)
            {
                // Takes the 36 characters after the AppGroup root as the sandbox folder name.
                Notes9AppSandboxName = e.FileName.Substring(Notes9AppSandboxRoot.Length, 36);
            }
            else if (e.FileName.StartsWith(Notes9AppSandboxRoot)
                && e.FileName.Length >= Notes9AppSandboxRoot.Length + 37)
            {
                IPathService pathUtils = storage.PathUtils;
                // The +37 skips the 36-character folder name and its slash. For example,
                // "/var/mobile/Containers/Shared/AppGroup/<36 chars>/Media/a.jpg" gives path
                // "Media/a.jpg".
                string path = e.FileName.Substring(Notes9AppSandboxRoot.Length + 37);
                if (BackupService.GetBackupFileId(Notes9AppDomain, path) == e.FileID)
                {
                    Notes9AppSandboxName = e.FileName.Substring(Notes9AppSandboxRoot.Length, 36);
                    string tempPath = pathUtils.Combine(pathUtils.GetRootDirectoryName(path),
                                         pathUtils.CombineExtension(e.FileID, e.Extension)
                                        );
                    e.OutFileName = pathUtils.ReplacePathInvalidChars(pathUtils.Combine("Notes", tempPath), '_');
                    e.UseFile = true;
                    return;
                }
            }
            base.OnCheckBackupFile(e);
        }

        private bool IsSameNotesMediaOrPreviews(string relFileName)
        {
            return (relFileName.StartsWith(@"Media/", StringComparison.Ordinal)
                && relFileName.Length > 43
                )
                ||
                (relFileName.StartsWith(@"@Previews/", StringComparison.Ordinal)
                && relFileName.Length > 46
                );
        }
        public override bool OnCheckIncBackupFile(MBFileRecord fileRecord)
        {
            bool useFile = base.OnCheckIncBackupFile(fileRecord);
            if (!useFile)
            {
                string key = fileRecord.Key;
                string domain = fileRecord.Domain;
                string path = fileRecord.Path;
                try
                {
                    // The base result and an empty path both keep the file rejected. After that,
                    // only regular files in the Notes group domain are considered.
                    if (!useFile && !string.IsNullOrEmpty(path))
                    {
                        if (domain == Notes9AppDomain)
                        {
                            if (fileRecord.Type == FileSystemType.File)
                            {
                                IPathService pathUtils = storage.PathUtils;
                                foreach (KeyValuePair<string, string> kp in attachDomainPaths)
                                {
                                    if (path.StartsWith(kp.Key, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // For key K and path "Media/a/b.jpg", the target is K with
                                        // b.jpg's extension under Notes/Media, with separators
                                        // normalised. The file is taken only if that target is not
                                        // yet in storage.
                                        string outputFile = pathUtils.ReplaceDirectorySeparatorChars(pathUtils.Combine(kp.Value, pathUtils.CombineExtension(key, pathUtils.GetExtension(path))));
                                        useFile = !storage.FileExists(outputFile);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception logs and rejects the file rather than stopping the incremental
                    // check.
                    Loger.Write(ex);
                    useFile = false;
                }
            }
            return useFile;
        }
        /// <summary>
        /// Opens the just-copied database and builds a fresh id-to-name map for its attachments.
        /// Two names that give the same id collapse into one entry. It then counts ids already in
        /// attachmentFileIds that appear in the map. If opening or reading fails, the error is
        /// logged and the previous map stays.
        /// </summary>
        private void LoadNotesAttachments(IFileInfo fileInfo)
        {
            try
            {
                using (NotesDB9 db = new NotesDB9(fileInfo, device.Info.ProductVersion))
                {
                    IList<string> attachmentRelativeFileNames = db.GetAllAttachmentFileFullNameList();
                    needAttachmentFiles = new Dictionary<string, string>();
                    foreach (string relFileName in attachmentRelativeFileNames)
                    {
                        string fileID = BackupService.GetBackupFileId(Notes9AppDomain, relFileName);
                        string needName = relFileName;
                        needAttachmentFiles[fileID] = needName;
                    }
                    if (needAttachmentFiles.Count > 0)
                    {
                        foreach (string fileID in attachmentFileIds)
                        {
                            if (needAttachmentFiles.ContainsKey(fileID))
                            {
                                backupedAttachmentCount++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
        }
        /// <summary>
        /// The setter acts only when the value changes. An empty value is stored, but no
        /// directories are added for it.
        /// </summary>
        private string Notes9AppSandboxName
        {
            get
            {
                return notes9AppSandboxName;
            }
            set
            {
                if (value != notes9AppSandboxName)
                {
                    notes9AppSandboxName = value;
                    if (!string.IsNullOrEmpty(notes9AppSandboxName))
                    {
                        // Each folder is mapped to a Notes/ output directory. The indexer
                        // overwrites existing entries, so repeated names add nothing twice.
                        includeDirs[string.Format(@"/var/mobile/Containers/Shared/AppGroup/{0}/Media/", notes9AppSandboxName)] = @"Notes/Media/";
                        includeDirs[string.Format(@"/var/mobile/Containers/Shared/AppGroup/{0}/Previews/", notes9AppSandboxName)] = @"Notes/Previews/";
                        includeDirs[string.Format(@"/var/mobile/Containers/Shared/AppGroup/{0}/FallbackImages/", notes9AppSandboxName)] = @"Notes/FallbackImages/";
                    }
                }
            }
        }
    }
}

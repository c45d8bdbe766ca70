/*
 * Builds backup-database records for messages: the SMS database files under HomeDomain, and each
 * message attachment under MediaDomain or HomeDomain, on top of the base build task. The
 * constructor picks the device-side mobile root prefix from the OS major version. OnWork runs the
 * database pass before the attachment pass. The attachment pass strips that prefix from each
 * device path, picks a domain from the leading folder, registers new parent directories once, and
 * records the local copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Protocols 
{
    internal class SMSMbdbBuildTask : MbdbBuildTask
    {
        public const string VarMobilePath = "/var/mobile/";
        public const string PrivateVarMobilePath = "/private/var/mobile/";
        private string mobileRootPath;
        private List<Attachment> allAttachs;
        /// <summary>
        /// Only the keys are read, by IsSmsAttachmentFile, as case-insensitive path prefixes.
        /// </summary>
        static Dictionary<string, string> attachDomainPaths = new Dictionary<string, string>()
        {
            {"Library/SMS/Attachments/", @"SMS/Attachments/"},
            {"Library/SMS/Parts/", @"SMS/Parts/"},
            {"Library/SMS/Drafts/", @"SMS/Drafts/"},
            {"Library/SMS/StickerCache/", @"SMS/StickerCache/"},
        };
        public SMSMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, List<Attachment> allAttachs
            , SyncCompletedHandler completed, object userState) : base(device, localsource, storage, completed, userState)
        {
            this.allAttachs = allAttachs;
            // Major version 5 or later uses "/var/mobile/" and earlier versions use
            // "/private/var/mobile/". Only the prefix's length is used later, because it is
            // removed by character count rather than matched.
            if (device.BaseDevice.Info.ProductVersion.Major >= 5)
            {
                mobileRootPath = VarMobilePath;
            }
            else
            {
                mobileRootPath = PrivateVarMobilePath;
            }
        }

        /// <summary>
        /// Both passes add the HomeDomain root, Library and Library/SMS directory records
        /// themselves. The task reports success here because per-attachment errors are caught and
        /// logged inside the attachment pass.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            UpdateSmsDbRecord();
            AddSmsAttachmentFilesRecord();
            return true;
        }
        void UpdateSmsDbRecord()
        {
            const string domain = "HomeDomain";
            AddDirRecord(domain, String.Empty);
            AddDirRecord(domain, @"Library");
            AddDirRecord(domain, @"Library/Preferences", null, MbdbProtectionClass.Logged, 16832);
            // The preferences plist is recorded only if a local copy exists, whereas sms.db below
            // is recorded without an existence check.
            IMutableFileInfo file = localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, @"Library/Preferences/com.apple.imservice.SMS.plist"));
            if (file.Exists)
            {
                AddFileRecord(domain, @"Library/Preferences/com.apple.imservice.SMS.plist", file, MbdbProtectionClass.Logged, true, 33152);
            }

            AddDirRecord(domain, @"Library/SMS", null, MbdbProtectionClass.Logged, 16832);
            file = localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, @"Library/SMS/sms.db"));
            AddFileRecord(domain, @"Library/SMS/sms.db", file, MbdbProtectionClass.ClassC, true, 33188);
            // On major version 5 or later, the -shm and -wal companions of sms.db are recorded as
            // well.
            if (device.BaseDevice.Info.ProductVersion.Major >= 5)
            {
                var smsdb_shm = @"Library/SMS/sms.db-shm";
                var smsdb_wal = @"Library/SMS/sms.db-wal";

                // The local path is the backup path of sms.db with the suffix appended, not the
                // backup path of the -shm relative path.
                file = localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, @"Library/SMS/sms.db") + @"-shm");
                if (!file.Exists)
                {
                    // When the file is missing, the empty using block opens it through
                    // IFileConsumerHelper and releases it. Refresh then reloads the file info so
                    // AddFileRecord sees its current state.
                    using (IFileConsumerHelper.Create(file))
                    {
                    }
                    file.Refresh();
                }
                AddFileRecord(domain, smsdb_shm, file, MbdbProtectionClass.ClassC, true, 33188);

                file = localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, @"Library/SMS/sms.db") + @"-wal");
                if (!file.Exists)
                {
                    using (IFileConsumerHelper.Create(file))
                    {
                    }
                    file.Refresh();
                }
                AddFileRecord(domain, smsdb_wal, file, MbdbProtectionClass.ClassC, true, 33188);
            }
        }
        void AddSmsAttachmentFilesRecord()
        {
            const string attachmentDomain = "MediaDomain";
            const string partsDomain = "HomeDomain";

            AddDirRecord(partsDomain, String.Empty);
            AddDirRecord(partsDomain, @"Library");

            AddDirRecord(partsDomain, @"Library/SMS", null, MbdbProtectionClass.Logged, 16832);
            // The Parts and MediaDomain directory records are added only when at least one
            // attachment exists.
            if (allAttachs.Count > 0)
            {
                AddDirRecord(partsDomain, "Library/SMS/Parts", null, MbdbProtectionClass.Logged, 16832);

                AddDirRecord(attachmentDomain, String.Empty);
                AddDirRecord(attachmentDomain, @"Library");

                AddDirRecord(attachmentDomain, @"Library/SMS", null, MbdbProtectionClass.Logged, 16832);
                AddDirRecord(attachmentDomain, @"Library/SMS/Attachments", null, MbdbProtectionClass.Logged, 16832);

                // Holds the directories already registered, so that AddDir is called once per
                // directory.
                Dictionary<string, string> dirs = new Dictionary<string, string>();
                foreach (Attachment source in allAttachs)
                {
                    try
                    {
                        string path = source.Path;
                        string localPath = source.LocalPath;
                        if (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(localPath))
                        {
                            string subPath = string.Empty;
                            // Example: with "/var/mobile/" (12 characters),
                            // "/var/mobile/Library/SMS/Parts/22/a.jpg" becomes
                            // "Library/SMS/Parts/22/a.jpg". Math.Min keeps Remove in range for
                            // short paths, so "abc" keeps "c".
                            string subMbdb = path.Remove(0, Math.Min(mobileRootPath.Length, path.Length - 1));
                            // Attachments and StickerCache map to MediaDomain, and Parts and
                            // Drafts map to HomeDomain. Parts needs its trailing slash to match.
                            // Any other path leaves subPath empty, so no directory is added, but
                            // the file record is still written with an empty domain.
                            if (subMbdb.StartsWith("Library/SMS/Attachments", StringComparison.OrdinalIgnoreCase))
                            {
                                subPath = attachmentDomain;
                            }
                            else if (subMbdb.StartsWith(@"Library/SMS/Parts/", StringComparison.OrdinalIgnoreCase))
                            {
                                subPath = partsDomain;
                            }
                            else if (subMbdb.StartsWith(@"Library/SMS/Drafts", StringComparison.OrdinalIgnoreCase))
                            {
                                subPath = partsDomain;
                            }
                            else if (subMbdb.StartsWith(@"Library/SMS/StickerCache", StringComparison.OrdinalIgnoreCase))
                            {
                                subPath = attachmentDomain;
                            }

                            // The directory is taken from the domain-relative path, not from the
                            // device path.
                            string dir = UnixPath.GetDirectoryName(subMbdb); //Library/SMS/Parts/22
                            if (!string.IsNullOrEmpty(dir) && !dirs.ContainsKey(dir) && !string.IsNullOrEmpty(subPath))
                            {
                                AddDir(subPath, dir, dirs);
                            }

                            IMutableFileInfo file = localsource.GetFile(localPath);
                            AddFileRecord(subPath, subMbdb, file, MbdbProtectionClass.ClassC, false);
                        }
                        else if (source.MediaType != MediaType.FaceTime)
                        {
                            Loger.Warn(string.Format("Invalid message attachment {0}", source.FileName));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Falls back to an empty name when the attachment or its file name is
                        // unavailable, so the log call itself cannot fail.
                        string fileName = string.Empty;
                        if (source != null && !string.IsNullOrEmpty(source.FileName))
                        {
                            fileName = source.FileName;
                        }

                        Loger.WriteLine("build sms attachment record error:" + fileName, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the record path lies strictly below one of the keys,
        /// case-insensitively. For example, "Library/SMS/Parts/22/a.jpg" matches, while
        /// "Library/SMS/Parts/" itself, an empty path or a null path does not.
        /// </summary>
        protected bool IsSmsAttachmentFile(MBFileRecord fileRecord)
        {
            if (!string.IsNullOrEmpty(fileRecord.Path))
            {
                foreach (var path in attachDomainPaths)
                {
                    if (!string.Equals(fileRecord.Path, path.Key, System.StringComparison.OrdinalIgnoreCase)
                        && fileRecord.Path.StartsWith(path.Key, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

}

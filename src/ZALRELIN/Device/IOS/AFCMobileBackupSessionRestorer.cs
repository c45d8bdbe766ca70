/*
 * Writes pending edits into the local backup manifest and then sends the result to the device.
 * Each ApplicationClipboardOperation subclass applies one change through UpataeToDisk (inserting a
 * directory, updating a file entry, inserting a change message or clearing all change messages)
 * and records in Successed whether it worked. AFCMobileBackupSessionRestorer first copies the
 * manifest file, then runs all commands inside one database transaction. After that it either
 * builds a per-file restore request, when the device supports partial restore, or calls
 * RestoreFullBackup. When a step fails and a copy was made, the copy is put back and the session's
 * domains are marked Error.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;


using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.LocalStorage;

using ZALRELIN.Device.IOS.FileSystems;

using ZALRELIN.Serialization.Property;
using ZALRELIN.Serialization;
using ZALRELIN.Data.Objects;
using ZALRELIN.Data;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    internal abstract class ApplicationClipboardOperation : IosFilesSync
    {
        public ApplicationClipboardOperation(
                ISyncItem item,
                SyncItemCompletedHandler handler, object userData)
            : base(null, null, null, userData, handler, item)
        {
        }

        /// <summary>
        /// Applies the change to the open manifest database. The restorer calls this inside its
        /// transaction, and a false return makes the whole restore fail.
        /// </summary>
        public abstract bool UpataeToDisk(DBManager db);
    }
    internal class UpdateDirectoryInformation : ApplicationClipboardOperation
    {
        public UpdateDirectoryInformation(BackupDirectoryItem direction, SyncItemCompletedHandler handler, object userData)
            : base(direction, handler, userData)
        {
        }

        public override bool UpataeToDisk(DBManager db)
        {
            // Succeeds only when InsertDirectory returns a positive number; zero counts as
            // failure.
            base.Successed = db.InsertDirectory(ThisTaskConfig) > 0;
            return base.Successed;
        }

        public BackupDirectoryItem ThisTaskConfig
        {
            get
            {
                return (BackupDirectoryItem)base.TaskConfig;
            }
        }
    }
    internal class UpdateFileEntryInformation : ApplicationClipboardOperation
    {
        public UpdateFileEntryInformation(BackupFileItem file, SyncItemCompletedHandler handler, object userData)
            : base(file, handler, userData)
        {
        }

        public override bool UpataeToDisk(DBManager db)
        {
            // As with directories, only a positive result from UpdataFileInfo counts as success.
            base.Successed = (db.UpdataFileInfo(ThisTaskConfig) > 0);
            return base.Successed;
        }

        public BackupFileItem ThisTaskConfig
        {
            get
            {
                return (BackupFileItem)base.TaskConfig;
            }
        }
    }
    internal class UpdataFileChangeMessage : ApplicationClipboardOperation
    {
        public UpdataFileChangeMessage(BackupMessageInfo message, SyncItemCompletedHandler handler, object userData)
            : base(message, handler, userData)
        {
        }

        public override bool UpataeToDisk(DBManager db)
        {
            // Uses >= 0, so a zero result still counts as success here, unlike the directory and
            // file updates.
            base.Successed = db.InsertFileChangeMessage(ThisTaskConfig) >= 0;
            return base.Successed;
        }

        public BackupMessageInfo ThisTaskConfig
        {
            get
            {
                return (BackupMessageInfo)base.TaskConfig;
            }
        }
    }
    internal class ClearFileChangeMessages : ApplicationClipboardOperation
    {
        public ClearFileChangeMessages(MobileBackupSession session, SyncItemCompletedHandler handler, object userData)
            : base(null, handler, userData)
        {
        }

        public override bool UpataeToDisk(DBManager db)
        {
            // Counts as success whenever ClearChangeMessages returns zero or more.
            base.Successed = db.ClearChangeMessages() >= 0;
            return base.Successed;
        }
    }

    internal partial class AFCMobileBackupSessionRestorer : TaskWorker
    {
        private MobileBackupSession session;
        /// <summary>
        /// Commands are run in array order within a single transaction.
        /// </summary>
        private ApplicationClipboardOperation[] commands;

        public AFCMobileBackupSessionRestorer(MobileBackupSession session, ApplicationClipboardOperation[] commands, SyncCompletedHandler handler, object userData)
            : base(handler, userData)
        {
            this.session = session;
            this.commands = commands;
        }

        /// <summary>
        /// Wraps the database restore in a file-level copy of the manifest, so that a failed
        /// restore can return the file to its earlier contents.
        /// </summary>
        private bool RestoreBackup(AMDeviceInfo deviceInfo)
        {
            bool result = false;
            string relativeDBPath, backupPath, dataBasePath;
            BackupUtil.GetDatabasePaths(deviceInfo, "backup-name", out relativeDBPath, out backupPath, out dataBasePath);
            using (FileBackupGuard guard = new FileBackupGuard(dataBasePath))
            {
                // CreateBackup reports whether a copy was made. Only then does the finally block
                // delete the copy on success or put it back on failure; without a copy the finally
                // block does nothing and the Error state is not set here.
                bool saved = guard.CreateBackup();
                try
                {
                    result = RestoreBackup(deviceInfo, dataBasePath);
                }
                finally
                {
                    if (saved)
                    {
                        if (result)
                        {
                            guard.DeleteBackup();
                        }
                        else
                        {
                            session.Domains.SyncState = SyncState.Error;
                            // The copy is deleted only after it has been put back; if Restore
                            // fails, the copy stays on disk.
                            if (guard.Restore())
                            {
                                guard.DeleteBackup();
                            }
                        }
                    }
                }
            }
            return result;
        }

        private bool RestoreBackup(AMDeviceInfo deviceInfo, string dataBasePath)
        {
            // result starts true, and `&=` below clears it when any command fails, so a failing
            // command stops the device restore.
            bool result = true;
            bool partialRestore = deviceInfo.Properties.SupportsPartialRestore;
            using (DBManager db = BackupUtil.OpenDatabase(deviceInfo, dataBasePath, true))
            {
                if (db.IsOpen)
                {
                    List<BackupMessageInfo> addedMessages = new List<BackupMessageInfo>();
                    // All command writes share one transaction. EndTransaction sits in a finally
                    // block, so it is reached even when a command throws.
                    db.BeginTransaction();
                    try
                    {
                        // One step per command plus one more, which RestoreFiles takes after the
                        // device request. For example, three commands give TotalSteps 4.
                        base.TotalSteps = commands.Length + 1;
                        foreach (ApplicationClipboardOperation command in commands)
                        {
                            // Cancelling leaves result as it was. On the partial path,
                            // RestoreFiles then sees IsCanceled and skips the device request.
                            if (base.IsCanceled)
                            {
                                break;
                            }
                            bool success = command.UpataeToDisk(db);
                            // Only successful commands whose item is a selected, non-folder
                            // message in state Added become uploads. Commands whose item is not a
                            // BackupMessageInfo give null here and are skipped.
                            BackupMessageInfo message = command.TaskConfig as BackupMessageInfo;
                            if (success && message != null)
                            {
                                if (message.IsSelected && message.MediaType != MediaType.Folder)
                                {
                                    if (message.State == ChangeState.Added)
                                    {
                                        addedMessages.Add(message);
                                    }
                                }
                            }
                            // Later commands still run after one fails.
                            result &= success;
                            base.PerformOneStep();
                        }
                    }
                    finally
                    {
                        db.EndTransaction();
                    }
                    // The device step runs only when every command succeeded and the loop was not
                    // cut short by a failure.
                    if (result)
                    {
                        if (partialRestore)
                        {
                            result = RestoreFiles(deviceInfo, dataBasePath, addedMessages);
                        }
                        else
                        {
                            result = RestoreFullBackup(deviceInfo, dataBasePath);
                        }
                    }
                }
                else
                {
                    session.Domains.SyncState = SyncState.Error;
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the restore request from fixed items (an options plist, the manifest, and the
        /// status and info files), followed by either removals for every stored device path
        /// (RestoreAll) or uploads for the added messages.
        /// </summary>
        private bool RestoreFiles(AMDeviceInfo deviceInfo, string dataBasePath, List<BackupMessageInfo> messages)
        {
            bool result = false;
            List<MobileBackupItem> items;
            string statusPath = PathUtil.GetSiblingPath(dataBasePath, "status-file");
            string infoPath = PathUtil.GetSiblingPath(dataBasePath, "info-file");
            items = new List<MobileBackupItem>();
            MemoryStream optionsStream = new MemoryStream();
            // The options are serialized into an in-memory stream as a binary plist, using a UTF-8
            // encoder that writes no byte-order mark.
            new PlistWriter(CreateRestoreOptions()).Write(optionsStream, PlistFormat.Binary, new UTF8Encoding(false), true, false);
            items.Add(new MobileBackupUploadItem(optionsStream, true, "restore-options", null, AppraisalType.Undefined));
            items.Add(new MobileBackupUploadItem(dataBasePath, "manifest-target", null, AppraisalType.Undefined));
            // A missing status or info file is replaced by an empty stream, so the request always
            // carries all four fixed items.
            if (File.Exists(statusPath))
            {
                items.Add(new MobileBackupUploadItem(statusPath, "status-target", null, AppraisalType.Undefined));
            }
            else
            {
                items.Add(new MobileBackupUploadItem(new MemoryStream(), true, "status-target", null, AppraisalType.Undefined));
            }
            if (File.Exists(infoPath))
            {
                items.Add(new MobileBackupUploadItem(infoPath, "info-target", null, AppraisalType.Undefined));
            }
            else
            {
                items.Add(new MobileBackupUploadItem(new MemoryStream(), true, "info-target", null, AppraisalType.Undefined));
            }
            // With RestoreAll, each non-empty stored device path becomes a remove item and the
            // messages list is ignored. A null FilePaths adds nothing.
            if (session.RestoreAll)
            {
                IList<string> filePaths = session.FilePaths;
                if (filePaths != null)
                {
                    foreach (string filePath in filePaths)
                    {
                        if (base.IsCanceled)
                        {
                            break;
                        }
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            string devicePath = BackupUtil.GetDevicePath(filePath);
                            items.Add(new MobileBackupRemoveItem(devicePath, null, AppraisalType.Undefined));
                        }
                    }
                }
            }
            else
            {
                // Otherwise, each non-folder message with a local file is uploaded to its
                // converted device path; messages without a local path are skipped.
                foreach (BackupMessageInfo message in messages)
                {
                    if (message.MediaType != MediaType.Folder)
                    {
                        string localPath = message.LocalPath;
                        if (!string.IsNullOrEmpty(localPath))
                        {
                            string devicePath = BackupUtil.GetDevicePath(message.DevicePath);
                            items.Add(new MobileBackupUploadItem(localPath, devicePath, null, AppraisalType.Undefined));
                        }
                    }
                }
            }
            // A cancel before this point skips the request and leaves result false. PerformOneStep
            // still runs, so the final step is always counted.
            if (!base.IsCanceled)
            {
                MobileBackupRestoreRequest request = new MobileBackupRestoreRequest(deviceInfo, items.ToArray(), null, AppraisalType.Undefined);
                result = base.ExecuteStep(request);
                if (result)
                {
                    // FinishRestore is called only after a successful request.
                    session.Device.DeviceInfo.FinishRestore(this, true);
                }
            }
            base.PerformOneStep();
            return result;
        }

        /// <summary>
        /// Gathers every message whose directory, file and own state are all neither Excluded nor
        /// Removed. An excluded or removed directory or file hides all its children, whatever their
        /// own states are.
        /// </summary>
        private List<BackupMessageInfo> CollectMessages()
        {
            List<BackupMessageInfo> messages = new List<BackupMessageInfo>();
            foreach (IBackupDirectory directory in session.Domains)
            {
                if (directory.State != ChangeState.Excluded)
                {
                    if (directory.State != ChangeState.Removed)
                    {
                        foreach (IBackupFile file in directory.Files)
                        {
                            if (file.State != ChangeState.Excluded)
                            {
                                if (file.State != ChangeState.Removed)
                                {
                                    foreach (BackupMessageInfo message in file.Messages)
                                    {
                                        if (message.State != ChangeState.Excluded)
                                        {
                                            if (message.State != ChangeState.Removed)
                                            {
                                                messages.Add(message);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return messages;
        }

        protected override bool DoInBackGround(object arg)
        {
            bool result = false;
            AMDeviceImp amDevice = session.Device;
            AMDeviceInfo deviceInfo = amDevice.DeviceInfo;
            result = RestoreBackup(deviceInfo);
            // base.DoInBackGround runs only when the restore succeeded.
            return result && base.DoInBackGround(arg);
        }

        /// <summary>
        /// Builds a dictionary holding a string value, an array of one string and two nested
        /// dictionaries, a settings dictionary and an integer. RestoreFiles writes it out as the
        /// restore-options upload.
        /// </summary>
        private PlistDictionary CreateRestoreOptions()
        {
            PlistDictionary options = new PlistDictionary();
            options.SetString("options-key-1", "options-value-1");
            PlistArray array = new PlistArray();
            options.Add("options-key-2", array);
            PlistDictionary first = new PlistDictionary();
            PlistDictionary second = new PlistDictionary();
            PlistDictionary firstValues = new PlistDictionary();
            array.Add("options-item-1");
            array.Add(first);
            first.Add("options-key-3", firstValues);
            firstValues.Add("options-key-4", 2);
            first.Add("options-key-5", new PlistArray());
            array.Add(second);
            PlistArray secondItems = new PlistArray();
            second.Add("options-key-6", secondItems);
            secondItems.Add("options-item-2");
            secondItems.Add("options-item-3");
            secondItems.Add("options-item-4");
            second.SetString("options-key-7", "options-item-2");
            PlistDictionary settings = new PlistDictionary();
            options.Add("options-key-8", settings);
            PlistDictionary settingValues = new PlistDictionary();
            settingValues.Add("options-key-4", 1);
            settings.Add("options-key-9", settingValues);
            options.Add("options-key-10", 100000);
            return options;
        }
    }
}

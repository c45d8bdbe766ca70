/*
 * Reads and edits the blocked-call list through a device backup rather than directly.
 * BlockedCallListBackupHandler names the one backup entry to fetch. BlockedListDBLoadTask reuses
 * the local copy of that entry if it is recent, fetches it again otherwise, and records its size
 * on the owner. Each SyncBlockedListAsyncTask subclass applies one change to an opened
 * IBlockedListDB through Prepare. BlockedListMbdbBuildTask then writes the records that restore
 * the edited file into the device's Library/Preferences. All of them find the file under the same
 * hashed backup key inside the device's UDID folder.
 */
namespace ZALRELIN.Device.IOS.BlockedList
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ZALRELIN.Configuration;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;

    internal class BlockedCallListBackupHandler : BackupHandler
    {
        /// <summary>
        /// The key maps to itself and is the same one DBPath, the build task and
        /// SaveBlockedListTask resolve with GetBackupFilePath, so changing it here means changing
        /// it at each of those places too.
        /// </summary>
        static Dictionary<string, string> dbfiles = new Dictionary<string, string>() {
            { "87e0d90ff42cd4c7453134571403103fb97af437", "87e0d90ff42cd4c7453134571403103fb97af437"}
        };
        /// <summary>
        /// A single device directory mapped to an empty string, handed to the base together with
        /// dbfiles and the NeedFiles completion mode.
        /// </summary>
        static Dictionary<string, string> dbincludedirs = new Dictionary<string, string>() { 
            { "/var/mobile/Library/Preferences/", "" }
        };

        AMDevice device;

        /// <summary>
        /// Both dictionaries are static, so every handler instance passes the same entries to the
        /// base; only the device differs per instance.
        /// </summary>
        public BlockedCallListBackupHandler(AMDevice device)
            : base(dbfiles, dbincludedirs, BackupHandler.CompleteWhith.NeedFiles)
        {
			this.device = device;
		}
    }

    /// <summary>
    /// SaveBlockedListTask.UploadFilesByBackup runs this with the backup folder as localsource and
    /// the restore folder as storage, so the records it adds describe the locally edited file.
    /// </summary>
    internal class BlockedListMbdbBuildTask : MbdbBuildTask
    {
        public BlockedListMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, SyncCompletedHandler completed, object userState)
            : base(device, localsource, storage, completed, userState)
        {
        }

        /// <summary>
        /// Returns true as soon as the records have been added; the outcome of each add call is not
        /// checked here.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            UpdateBlockedListDbRecord();
            return true;
        }

        private void UpdateBlockedListDbRecord()
        {
            const string domain = "HomeDomain";

            // Parent directories are recorded from the top down (domain root, Library,
            // Library/Preferences) before the file that sits inside them.
            AddDirRecord(domain, string.Empty, null, MbdbProtectionClass.ProtectionClassNone, 0x41c9);
            AddDirRecord(domain, "Library", null, MbdbProtectionClass.ProtectionClassNone, 0x41c9);
            AddDirRecord(domain, "Library/Preferences", null, MbdbProtectionClass.ProtectionClassC, 0x41ed);

            // Resolves the same hashed path that BlockedListDBLoadTask.DBPath reads and
            // SaveBlockedListTask edits, so the record carries the edited copy.
            var fileinfo = localsource.GetFile(
                PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder,
                device.BaseDevice.UDID, device.BaseDevice.GetBackupFilePath("87e0d90ff42cd4c7453134571403103fb97af437")));
            // The device-side path is relative to HomeDomain, matching the directory records added
            // just above.
            AddFileRecord(domain,
                "Library/Preferences/com.apple.cmfsyncagent.plist",
                fileinfo,
                MbdbProtectionClass.ProtectionClassC, true, 33152);
        }
    }
    
    /// <summary>
    /// Makes sure a usable local copy of the blocked-list database exists before it is read,
    /// fetching it from the device only when the copy is missing, empty or stale.
    /// </summary>
    internal class BlockedListDBLoadTask : AsyncTask
    {
        BlockedListManager owner;
        SyncLoadKind loadKind;
        Version osVersion;

        public BlockedListDBLoadTask(BlockedListManager owner, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;
            this.osVersion = owner.Device.BaseDevice.Info.ProductVersion;
        }

        /// <summary>
        /// Freshness is judged against the parent task's start time with ten seconds of slack. If
        /// the parent started at T, a copy written at T−5s is reused, while one written at T−15s is
        /// fetched again.
        /// </summary>
        protected override bool  OnWork(object workUserState)
        {
            bool needsync;
            var file = new FileInfo(DBPath);
            // A missing or zero-length file always forces a fetch.
            if (file.Exists && file.Length > 0)
            {
                needsync = (file.LastWriteTime < ParentTaskStartTime - TimeSpan.FromSeconds(10));
            }
            else
            {
                needsync = true;
            }

            // When the existing copy is fresh it counts as loaded without contacting the device.
            bool loaded = !needsync;
            if (needsync)
            {
                var baseDevice = owner.Device.BaseDevice;
                string local = PathUtils.Combine(IOSConfig.LocalTempPath, baseDevice.UDID);
                GetUserDatabasesTask task = new GetUserDatabasesTask(owner.Device, AMDeviceResKey.BlockList, local,
                    null, null);
                loaded = ExecuteTask(task, null, TaskStep.None, 1d);
                // FileInfo caches Exists and Length from its first query. Without Refresh the
                // checks below would still see the file as it was before the fetch.
                file.Refresh();
            }

            // DBSize changes only when a file is present after a successful load; otherwise the
            // owner keeps its previous value.
            if (loaded && file.Exists)
            {
                owner.DBSize = file.Length;
            }

            // A fetch that reports success but leaves an empty or missing file still makes the
            // task fail.
            return loaded && file.Exists && file.Length > 0;
        }

        /// <summary>
        /// Backup folder, then device UDID, then the backup file path for the key.
        /// SaveBlockedListTask builds the identical path inline.
        /// </summary>
        public string DBPath
        {
            get { return PathUtils.Combine(
                PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, owner.Device.BaseDevice.UDID),
                    owner.Device.BaseDevice.GetBackupFilePath("87e0d90ff42cd4c7453134571403103fb97af437")); }
        }
    }

    #region SyncXXX AsyncTask

    /// <summary>
    /// BlockedList sync task
    /// </summary>
    internal abstract class SyncBlockedListAsyncTask : SyncItemAsyncTask
    {
        /// <summary>
        /// Applies this task's single change to the already opened database and reports success.
        /// SaveBlockedListTask calls it once per task, in collection order, before one shared
        /// Commit.
        /// </summary>
        public abstract bool Prepare(IBlockedListDB calldb);

        /// <summary>
        /// Only the user state, completion handler and data item are passed on; the first three
        /// base arguments are null.
        /// </summary>
        public SyncBlockedListAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, dataItem)
		{
            
		}
    }

    /// <summary>
    /// Save item to blocked list
    /// </summary>
    internal class SaveBlockedListItemTask : SyncBlockedListAsyncTask, ITransactionAsyncTask
    {
        public SaveBlockedListItemTask(BlockedCallItem item,
            SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {
        }

        /// <summary>
        /// Writes the item using the device's two-letter region name. One or more affected rows
        /// counts as success and zero as failure; the same value is kept in IsSuccess.
        /// </summary>
        public override bool Prepare(IBlockedListDB calldb)
        {
            BlockedCallItem entity = DataItem;
            IsSuccess = calldb.UpdateItem(entity, entity.Owner.Device.DeviceInfo.TwoLetterRegionName) > 0;

            return IsSuccess;
        }

        /// <summary>
        /// Hides the base property with a typed view. The constructor accepts only a
        /// BlockedCallItem, so the cast holds for items given there.
        /// </summary>
        public new BlockedCallItem DataItem
        {
            get { return (BlockedCallItem)base.DataItem; }
        }

        /// <summary>
        /// True only when the sync action is AddedNew.
        /// </summary>
        public bool WithCount
        {
            get
            {
                return Action == SyncItemAction.AddedNew;
            }
        }
    }

    /// <summary>
    /// Empties the whole blocked list in one Prepare call, so no data item is given to the base.
    /// </summary>
    internal class ClearAllBlockedListTask : SyncBlockedListAsyncTask
    {
        private BlockedListManager owner;
        public ClearAllBlockedListTask(BlockedListManager owner,
            SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, itemCompleted, userState)
        {
            this.owner = owner;
        }

        public override bool Prepare(IBlockedListDB calldb)
        {
            long count = calldb.ClearAll();
            // Zero removed entries still counts as success, so clearing an already empty list
            // passes; only a negative count fails.
            IsSuccess = count >= 0;
            return IsSuccess;
        }
    }

    #endregion
}

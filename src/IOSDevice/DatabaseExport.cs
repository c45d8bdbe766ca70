/*
 * Fetches a device's media library database into a local per-device folder, and checks that synced
 * media reached the device. AFC_SQLite downloads the main database file over AFC, plus each of its
 * two companion files that exists, while holding the AFC connection lock and the export info's
 * sync bracket. If that chain stops short while the link is still up, it extracts a device backup
 * into the same folder instead. Its DatabaseFile and Database properties then expose the local
 * copy. MediaVerifyTask checks one media item against a media index or a storage volume.
 * AFC_MediaVerifier tries the index route for all tasks first, falls back to storage, and then
 * completes any task still open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Multimedia.Database;

namespace IOSDevice
{
    // ----- Database file exporter -----

    internal class AFC_SQLite : AFCExporter
    {
        /// <summary>
        /// Device-side folder and file names of the media library database, its companion files,
        /// the artwork store and the CDB store.
        /// </summary>
        public const string ITUNES_DATABASE_DIR = "/iTunes_Control/iTunes/";
        public const string MS_ITUNES_DATABASE_FILE = "MediaLibrary.sqlitedb";
        private const string MS_ITUNES_DATABASE_FILE_WAL = "MediaLibrary.sqlitedb-wal";
        private const string MS_ITUNES_DATABASE_FILE_SHM = "MediaLibrary.sqlitedb-shm";
        private const string MS_ITUNES_ARTWORK_DIR = "/iTunes_Control/iTunes/Artwork";
        private const string MS_ITUNES_ARTWORK_FILE = "MediaLibrary-artwork.data";
        private const string MS_ITUNES_CDB_DIR = "/iTunes_Control/iTunes/iTunesCDB";
        private const string MS_ITUNES_CDB_FILE = "iTunesCDB";
        public const string ITUNES_DATABASE_FILE = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb";
        private const string ITUNES_DATABASE_FILE_WAL = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb-wal";
        private const string ITUNES_DATABASE_FILE_SHM = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb-shm";

        /// <summary>
        /// Export context that supplies the device, and the BeginSync/EndSync pair that ThreadProc
        /// wraps around its work.
        /// </summary>
        private ExportInfo info;
        /// <summary>
        /// Local per-device folder, built from the data root, the device's unique id and a
        /// string-table subfolder name. The database file inside it is the download target, and it
        /// is what DatabaseFile and Database point at.
        /// </summary>
        private string strBackupDir;
        private string strBackupFile;

        /// <summary>
        /// Only computes the local paths. Nothing is downloaded or created until ThreadProc runs.
        /// </summary>
        public AFC_SQLite(ExportInfo e, bool ignoreBackup, SyncProgressHandler p, Object sender) :
            base(p, sender)
        {
            info = e;
            SyncDevice device = e.Device;
            DeviceServices services = device.ServerServices;
            strBackupDir = System.IO.Path.Combine(BackupPaths.DataDir, System.IO.Path.Combine(services.UniqueId, StringTable.Get(13934)));
            strBackupFile = System.IO.Path.Combine(strBackupDir, StringTable.Get(15971));
        }

        /// <summary>
        /// Resolved once, when the class is first used, from the same string-table entry that
        /// AFC_SQLiteArtwork checks on the device.
        /// </summary>
        public static readonly string ITUNES_ARTWORK_DATABASE_FILE = StringTable.Get(16014);

        /// <summary>
        /// Returns true as soon as the main file and every companion that exists on the device are
        /// downloaded. A companion absent on the device is skipped, not treated as a failure. If a
        /// stage fails or is cancelled while the AFC link is still connected and the work is not
        /// cancelled, it extracts a device backup into the folder instead. The finally block
        /// releases the AFC lock and ends the sync on every path, including the early returns.
        /// </summary>
        protected override bool ThreadProc(object tag)
        {
            SyncDevice device = info.Device;
            DeviceServices services = device.ServerServices;
            try
            {
                // BeginSync sits inside the try so that the EndSync in finally always pairs with
                // it.
                info.BeginSync();
                // The lock is held for the whole download, so other users of the AFC connection
                // cannot interleave requests with it.
                services.LockServerConn(AMDeviceResKey.Afc);
                AFCCommands afc = services.Afc;
                OutputUtil.WriteLine(StringTable.Get(15445), OutputType.Detail);
                this.Value = 4;
                // Local targets for the two companion files, in the same folder as the main file.
                string walFile = System.IO.Path.Combine(strBackupDir, StringTable.Get(15490));
                string shmFile = System.IO.Path.Combine(strBackupDir, StringTable.Get(15541));
                // Each stage needs the one before it: first the main file, then each companion
                // only if it exists remotely. Cancellation is checked between stages.
                if (!this.IsCancelled && this.WaitTask(afc.DownloadFile(StringTable.Get(15592), strBackupFile, null, TaskOwner.Default)))
                {
                    this.CheckWorkerCancelled();
                    if (!this.IsCancelled && (!afc.FileExists(StringTable.Get(15681)) || this.WaitTask(afc.DownloadFile(StringTable.Get(15681), walFile, null, TaskOwner.Default))))
                    {
                        this.CheckWorkerCancelled();
                        if (!this.IsCancelled && (!afc.FileExists(StringTable.Get(15778)) || this.WaitTask(afc.DownloadFile(StringTable.Get(15778), shmFile, null, TaskOwner.Default))))
                        {
                            this.CheckWorkerCancelled();
                            OutputUtil.WriteLine(StringTable.Get(15875), OutputType.Detail);
                            return true;
                        }
                    }
                }
                // Reached when a download failed or when cancellation stopped the chain.
                if (!this.IsCancelled && afc.IsConnected)
                {
                    MobileBackupReader backup = new MobileBackupReader(services);
                    if (!Directory.Exists(strBackupDir))
                    {
                        Directory.CreateDirectory(strBackupDir);
                    }
                    bool extracted = backup.ExtractTo(strBackupDir);
                    // This path sets ErrorText and returns true whatever ExtractTo reported.
                    this.ErrorText = StringTable.Get(15916);
                    return true;
                }
            }
            finally
            {
                services.UnlockServerConn(AMDeviceResKey.Afc);
                info.EndSync();
                OutputUtil.WriteLine(StringTable.Get(15875), OutputType.Detail);
            }
            // Reached only when the link is down or the work was cancelled. Success then depends
            // only on whether a database file is already on disk, which may be one from an earlier
            // run.
            return File.Exists(strBackupFile);
        }

        /// <summary>
        /// The path is valid right after construction, but the file may not exist until ThreadProc
        /// has succeeded.
        /// </summary>
        public string DatabaseFile
        {
            get
            {
                return strBackupFile;
            }
        }

        /// <summary>
        /// Builds a new wrapper over the local file on every get. Devices whose AFC product major
        /// version is below 5 give null; for example, 4.x yields null, while 5.0 and later yield a
        /// MediaLibraryDatabase.
        /// </summary>
        public MediaDatabase Database
        {
            get
            {
                DeviceServices services = info.Device.ServerServices;
                if (services.Afc.ProductVersion.Major >= 5)
                {
                    return new MediaLibraryDatabase(services, strBackupFile);
                }
                return null;
            }
        }
    }

    // ----- Media verification -----

    internal class MediaVerifyTask : MediaSyncTask
    {
        /// <summary>
        /// The first three base arguments are null. The media item becomes the task's Item, which
        /// Media casts back.
        /// </summary>
        public MediaVerifyTask(MediaMixtureInfo media, ISyncObject owner, object sender) :
            base(null, null, null, sender, owner, SyncTaskKind.Verify, media)
        {
        }

        /// <summary>
        /// Looks the item up by its relative path under the volume root, and creates it if it is
        /// missing. The item counts as verified only when its stored size equals the expected media
        /// size, and only then is it committed. Any exception is logged and yields false.
        /// IsVerified is overwritten on every call, so a later failed check clears an earlier
        /// success.
        /// </summary>
        public bool VerifyOnStorage(StorageObject volume)
        {
            bool result = false;
            try
            {
                MediaMixtureInfo media = Media;
                StorageItem item = StorageHelper.Find(volume.Root, media.RelativePath);
                if (item == null)
                {
                    item = volume.Root.CreateItem(0, media.RelativePath);
                }
                // CreateItem may return null, and then the check fails.
                if (item != null)
                {
                    StorageObject stored = new StorageObject(item);
                    if (stored.Size == media.Size)
                    {
                        item.Commit(0);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                OutputUtil.WriteException(StringTable.Get(16292), ex);
            }
            base.IsVerified = result;
            return result;
        }

        /// <summary>
        /// Verified only if the device path is in the index, and also the companion path when the
        /// media has one. An exception returns false and leaves IsVerified unchanged.
        /// VerifyOnStorage, by contrast, sets it even after an error.
        /// </summary>
        public bool VerifyInIndex(MediaIndex index, Dictionary<string, string> paths)
        {
            bool result = false;
            try
            {
                result = MediaIndexHelper.Contains(index, Media.DevicePath, paths);
                if (Media.HasCompanion)
                {
                    result &= MediaIndexHelper.Contains(index, Media.CompanionPath, paths);
                }
                base.IsVerified = result;
            }
            catch (Exception ex)
            {
                OutputUtil.WriteException(StringTable.Get(16347), ex);
            }
            return result;
        }

        /// <summary>
        /// The cast throws InvalidCastException if Item is not a MediaMixtureInfo. The constructor
        /// always passes one.
        /// </summary>
        public MediaMixtureInfo Media
        {
            get
            {
                return (MediaMixtureInfo)base.Item;
            }
        }
    }

    internal class AFC_MediaVerifier : AFCExporter
    {
        private SyncDevice device;
        /// <summary>
        /// Ensures the session is reopened at most once per verifier instance, even if ThreadProc
        /// runs again.
        /// </summary>
        private bool reconnectTried;
        private MediaVerifyTask[] tasks;

        public AFC_MediaVerifier(SyncDevice d, MediaVerifyTask[] t, SyncProgressHandler p, Object sender) :
            base(p, sender)
        {
            device = d;
            tasks = t;
        }

        /// <summary>
        /// Storage is tried only when the index route returns false. Afterwards every task not yet
        /// completed is completed, so anything waiting on a task is released whichever route
        /// succeeded, if any.
        /// </summary>
        protected override bool ThreadProc(object tag)
        {
            bool result = true;
            this.Value = tasks.Length;
            result = VerifyByIndex();
            if (!result)
            {
                result = VerifyByStorage();
            }
            foreach (MediaVerifyTask task in tasks)
            {
                if (!task.IsCompleted)
                {
                    task.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Works only when the port handle is a MediaDeviceEntry. An unusable node may trigger one
        /// session reopen and rescan, after which the node is read again. The method then loads the
        /// device index and maps each task's device path and companion path to that task. It
        /// matches the map against the index, queries result codes, and completes tasks with those
        /// codes.
        /// </summary>
        private bool VerifyByIndex()
        {
            bool result = false;
            MediaDeviceEntry entry = device.Port.Handle as MediaDeviceEntry;
            IList<int> codes = null;
            if (entry != null)
            {
                DeviceNode node = entry.Connection.Node;
                // Any status other than the default value counts as unusable.
                if (node == null || node.Status != default(DeviceNodeStatus))
                {
                    if (!reconnectTried && DeviceSettings.AllowReconnect)
                    {
                        DeviceSession session = device.Port as DeviceSession;
                        if (session != null)
                        {
                            reconnectTried = true;
                            // Suspended for the reopen; the session is resumed in finally even if
                            // the reopen or the rescan throws.
                            session.Suspend(SessionFlags.All);
                            try
                            {
                                if (this.WaitTask(session.Reopen(true)))
                                {
                                    CommandResult rescan = device.Port.SendCommand(DeviceCommand.Rescan, IntPtr.Zero, CommandMode.Wait, null, TaskOwner.Default);
                                    // The rescan wait result is not checked; the node is read
                                    // again either way.
                                    bool rescanned = this.WaitFor(rescan, 20000);
                                    node = entry.Connection.Node;
                                }
                            }
                            finally
                            {
                                session.Resume(true);
                            }
                        }
                    }
                }
                if (node != null)
                {
                    MediaIndex index = MediaIndexHelper.Load(node.Root, entry.Identifier);
                    if (index != null)
                    {
                        this.Value = this.Value + 1;
                        Dictionary<string, object> taskMap = new Dictionary<string, object>();
                        foreach (MediaVerifyTask task in tasks)
                        {
                            MediaMixtureInfo media = task.Media;
                            // A later task with the same path replaces an earlier one. A companion
                            // path maps to the same task as its main file.
                            taskMap[media.DevicePath] = task;
                            if (media.HasCompanion)
                            {
                                if (!string.IsNullOrEmpty(media.CompanionPath))
                                {
                                    taskMap[media.CompanionPath] = task;
                                }
                            }
                            this.CheckWorkerCancelled();
                        }
                        Dictionary<string, string> found = MediaIndexHelper.Match(index, taskMap);
                        result = MediaIndexHelper.Query(index, found.Keys, ref codes);
                        if (result)
                        {
                            // Codes pair with entries by position. On a count mismatch no task is
                            // completed here, result stays true, and ThreadProc's closing loop
                            // completes the tasks instead.
                            if (codes.Count == found.Count)
                            {
                                int position = 0;
                                // Dictionary Values enumerate in the same order as the Keys passed
                                // to Query. Example: with three matches and codes {0, 5, 0}, the
                                // first and third tasks complete as successes and the second
                                // completes with ErrCode 5 as a failure.
                                foreach (string key in found.Values)
                                {
                                    object value;
                                    if (taskMap.TryGetValue(key, out value))
                                    {
                                        AFCExporter task = (AFCExporter)value;
                                        task.ErrCode = codes[position];
                                        task.Complete(task.ErrCode == 0);
                                    }
                                    position++;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fallback route, used only when the port handle is a StorageDeviceEntry with a node.
        /// Volumes are found by a key that joins manufacturer and model with a string-table
        /// separator, plus the device's custom name. Every task is checked on each volume in turn.
        /// The first volume on which all tasks pass returns true; if none does, the result is
        /// false.
        /// </summary>
        private bool VerifyByStorage()
        {
            bool result = false;
            DeviceDescriptor descriptor = device.Info;
            string customName = descriptor.CustomName;
            StorageDeviceEntry entry = device.Port.Handle as StorageDeviceEntry;
            if (entry != null)
            {
                DeviceNode node = entry.Connection.Node;
                if (node != null)
                {
                    string key = string.Concat(descriptor.Manufacturer, StringTable.Get(110), descriptor.Model);
                    StorageObject[] volumes = StorageHelper.FindVolumes(key, customName, node.Storages);
                    if (volumes != null)
                    {
                        if (volumes.Length > 0)
                        {
                            foreach (StorageObject volume in volumes)
                            {
                                result = true;
                                foreach (MediaVerifyTask task in tasks)
                                {
                                    // The non-short-circuit &= still calls VerifyOnStorage for
                                    // every task after a failure. Each task's IsVerified therefore
                                    // reflects the volume checked last.
                                    result &= task.VerifyOnStorage(volume);
                                    this.CheckWorkerCancelled();
                                }
                                if (result)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}

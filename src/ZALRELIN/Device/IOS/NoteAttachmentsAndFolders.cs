/*
 * Builds an in-memory model of iOS Notes folders, notes and attachments from a device backup, and
 * queues their saves. NotesDBParseTask opens the notes database under a device resource lock,
 * clears the manager's folder list, and builds folders, then notes, then attachments. It calls
 * AcceptChanges on each object after its children are attached, so freshly loaded data is not
 * reported as changed. NoteAttachment finds a local file for each attachment by hashing candidate
 * backup paths, falling back to a Manifest.db lookup or to the largest preview image. Every save
 * is built as a task and queued on the manager through AddTaskDelayCommit, and the lists pass new
 * ids to UpdateMaxId.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Wraps one attachment record. The localPath field caches the resolved file on local disk, and
    /// thumbPath and thumbname hold the preview image chosen most recently.
    /// </summary>
    internal class NoteAttachment : BaseIOSNoteAttachment<BaseIOSNoteAttachmentRecord>, INoteAttachment
    {
        /// <summary>
        /// The note this attachment belongs to. The manager reached through owner.Owner.Owner
        /// supplies ids, the device UDID and the task queue.
        /// </summary>
        private NoteItem owner;
        /// <summary>
        /// Empty means not yet resolved. The LocalPath getter fills it lazily and then keeps
        /// returning it.
        /// </summary>
        private string localPath;

        /// <summary>
        /// Stays null for attachments made with the file-name constructor, so preview searches on
        /// those objects find nothing.
        /// </summary>
        private IList<BaseIOSNoteAttachmentThumbnailRecord> thumbnailRecords;

        /// <summary>
        /// Written together with thumbname by GetMaxLocalPreviewFile, which resets both to empty on
        /// every call.
        /// </summary>
        private string thumbPath;

        private string thumbname;

        /// <summary>
        /// Creates a new attachment. It takes a fresh id from the manager's IncId, links the note
        /// id, and generates uppercase GUIDs for uid and folder. Path becomes Media/&lt;folder
        /// GUID&gt;/&lt;fileName&gt;, for example "Media/&lt;GUID&gt;/photo.jpg".
        /// </summary>
        public NoteAttachment(NoteItem owner, string fileName)
            : base(fileName)
        {
            // The first string is removed from the start of device paths before hashing, and the
            // second is prepended to relative paths to form the hash input.
            this.pathStartReplace = "/var/mobile/Applications/group.com.apple.notes/";
            this.groupNotesDomain = "AppDomainGroup-group.com.apple.notes-";
            this.owner = owner;
            Record.id = owner.Owner.Owner.IncId();
            Record.noteId = owner.Id;
            Record.uid = Guid.NewGuid().ToString().ToUpper();
            Record.folder = Guid.NewGuid().ToString().ToUpper();
            this.Path = UnixPath.Combine("Media", Record.folder, fileName);
        }

        /// <summary>
        /// Builds an attachment from a loaded record and copies its thumbnail records. It then
        /// resolves localPath from Record.Path through the backup lookup, or through the largest
        /// preview image.
        /// </summary>
        internal NoteAttachment(NoteItem owner, BaseIOSNoteAttachmentRecord record, IEnumerable<BaseIOSNoteAttachmentThumbnailRecord> thumbnailRecords)
            : base(record)
        {
            this.pathStartReplace = "/var/mobile/Applications/group.com.apple.notes/";
            this.groupNotesDomain = "AppDomainGroup-group.com.apple.notes-";
            this.owner = owner;
            this.thumbnailRecords = new List<BaseIOSNoteAttachmentThumbnailRecord>(thumbnailRecords);

            // localPath has just been declared and is still empty here, so this branch depends
            // only on whether the record carries a path.
            if (String.IsNullOrEmpty(this.localPath) && !string.IsNullOrEmpty(this.Record.Path))
            {
                // Calls RemoveStart with pathStartReplace, so the path passed on is relative to
                // the notes group container.
                string path = this.Record.Path.RemoveStart(this.pathStartReplace);
                this.localPath = this.GetNoteAttachmentPath(path);

                // When no backup file is found, or the attachment has a parent (ParentId > 0), the
                // largest preview image is used instead. The record's file name, extension and
                // MIME type then describe that preview rather than the original file.
                if (string.IsNullOrEmpty(this.localPath) || base.ParentId > 0)
                {
                    this.localPath = this.GetMaxLocalPreviewFile(UnixPath.GetFileNameWithoutExtension(this.Record.Path));
                    if (string.IsNullOrEmpty(this.localPath))
                    {
                        Loger.Error("<iTunes_Notes> LoadAttachment error: " + this.Record.Path);
                    }
                    else
                    {
                        Record.FileName = this.thumbname;
                        Record.Extension = UnixPath.GetExtensionWithoutDot(this.thumbname);
                        Record.MimeType = MimeTypes.MimeTypeByExtension(Record.Extension);
                    }
                }
            }
            // Size is taken from disk only when the file exists. Otherwise the record keeps the
            // size it was loaded with.
            if (!String.IsNullOrEmpty(this.localPath))
            {
                FileInfo fileInfo = new FileInfo(this.localPath);
                if (fileInfo.Exists)
                {
                    record.Size = fileInfo.Length;
                }
            }

            // Runs the preview search again only to refresh thumbPath and thumbname; the returned
            // path is not used here.
            if (!String.IsNullOrEmpty(this.Record.Path))
                this.GetMaxLocalPreviewFile(UnixPath.GetFileNameWithoutExtension(this.Record.Path));
        }
        private string pathStartReplace;
        private string groupNotesDomain;

        /// <summary>
        /// Last-resort lookup in the backup's Manifest.db. It takes the first row in the notes
        /// domain whose relativePath ends with the file name, excluding rows whose flags equal 2.
        /// Single quotes are doubled so the name stays one SQL literal. Returns empty when the
        /// manifest is missing or no row matches.
        /// </summary>
        private string GetAttachmentPath(string path)
        {
            string ret = String.Empty;
            string manifestPath = UnixPath.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, owner.Owner.Owner.Device.BaseDevice.UDID, "Manifest.db");
            if (File.Exists(manifestPath))
            {
                string fileName = UnixPath.GetFileName(path);
                using (SqliteHelper sqlHelper = new SqliteHelper(manifestPath))
                {
                    var sql = string.Format("select fileID from Files where flags != 2 and domain = 'AppDomainGroup-group.com.apple.notes' and relativePath like '%{0}'  limit 1", (fileName ?? string.Empty).Replace("'", "''"));
                    var fileId = sqlHelper.ExecuteStringScalar(sql);
                    if (!string.IsNullOrEmpty(fileId))
                    {
                        // The fileID found is mapped through GetBackupFilePath under <backup
                        // folder>/<UDID>. This returned path is not checked for existence.
                        ret = PathUtils.Combine(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, owner.Owner.Owner.Device.BaseDevice.UDID), owner.Owner.Owner.Device.BaseDevice.GetBackupFilePath(fileId));
                    }
                    sqlHelper.Close();
                }
            }
            return ret;
        }
        /// <summary>
        /// Tries candidates in this order: the path as given, LocalAccount/path,
        /// Accounts/LocalAccount/path, FallbackImages/path, and finally the manifest lookup. Each
        /// candidate is hashed with SHA-1 together with the groupNotesDomain prefix. The result is
        /// an existing backup file, the manifest-derived path, or an empty string.
        /// </summary>
        private string GetNoteAttachmentPath(string path)
        {
            Loger.WriteLine("NoteAttachment : " + path, LogLevel.Debug);
            string checkPath;
            string backupFolder = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, owner.Owner.Owner.Device.BaseDevice.UDID);
            string hash = HashHelper.ComputeSHA1(
                            groupNotesDomain + path,
                            System.Text.Encoding.UTF8,
                            false
            );
            string fileId = PathUtils.Combine(backupFolder, owner.Owner.Owner.Device.BaseDevice.GetBackupFilePath(hash));
            
            // The prefixed candidates are tried only when the direct hash misses and the path is
            // non-empty.
            if (!File.Exists(fileId) && !String.IsNullOrEmpty(path))
            {
                // When the path already contains LocalAccount, this candidate is skipped, and the
                // next check still tests the direct-hash path.
                if (!path.Contains("LocalAccount"))
                {
                    checkPath = UnixPath.Combine("LocalAccount", path);
                    fileId = PathUtils.Combine(backupFolder, owner.Owner.Owner.Device.BaseDevice.GetBackupFilePath(HashHelper.ComputeSHA1(groupNotesDomain + checkPath, System.Text.Encoding.UTF8, false)));
                }
                if (!File.Exists(fileId))
                {
                    checkPath = UnixPath.Combine("Accounts", "LocalAccount", path);
                    fileId = PathUtils.Combine(backupFolder, owner.Owner.Owner.Device.BaseDevice.GetBackupFilePath(HashHelper.ComputeSHA1(groupNotesDomain + checkPath, System.Text.Encoding.UTF8, false)));
                }
                if (!File.Exists(fileId))
                {
                    checkPath = UnixPath.Combine("FallbackImages", path);
                    fileId = PathUtils.Combine(backupFolder, owner.Owner.Owner.Device.BaseDevice.GetBackupFilePath(HashHelper.ComputeSHA1(groupNotesDomain + checkPath, System.Text.Encoding.UTF8, false)));
                }
            }
            // The manifest lookup runs only after every hashed candidate has missed.
            if (!File.Exists(fileId))
            {
                fileId = GetAttachmentPath(path);
            }
            
            return fileId;
        }

        /// <summary>
        /// Resets the preview fields. For each thumbnail it tries Previews/&lt;thumbname&gt;.png
        /// and then .jpg, and keeps the largest existing file. The comparison is strict, so on a
        /// tie the first file found wins. Example: a 12 KB png followed by a 40 KB jpg selects the
        /// jpg, and thumbname becomes "&lt;thumbname&gt;.jpg". Returns empty when nothing is found.
        /// </summary>
        private string GetMaxLocalPreviewFile(string fileName)
        {
            this.thumbname = String.Empty;
            this.thumbPath = String.Empty;
            if (this.thumbnailRecords != null)
            {
                long maxFileLength = 0;
                string[] exts = new string[] { "png", "jpg" };
                foreach (BaseIOSNoteAttachmentThumbnailRecord item in this.thumbnailRecords)
                {
                    foreach (string ext in exts)
                    {
                        string fileName2 = string.Format("Previews/{0}.{1}", item.thumbname, ext);
                        string test = GetNoteAttachmentPath(fileName2);
                        if (!String.IsNullOrEmpty(test))
                        {
                            FileInfo fileInfo = new FileInfo(test);
                            if (fileInfo.Exists && fileInfo.Length > maxFileLength)
                            {
                                maxFileLength = fileInfo.Length;
                                this.thumbPath = test;
                                thumbname = String.Format("{0}.{1}", item.thumbname, ext);
                            }
                        }
                    }
                }
            }
            return this.thumbPath;
        }
        
        /// <summary>
        /// Queues the save on the manager instead of running it, and returns the task so the caller
        /// can follow it.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);
            this.owner.Owner.Owner.AddTaskDelayCommit(task);

            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return new NoteItemAttachmentSaveTask(this, completed, userState);
        }

        /// <summary>
        /// Reading LocalPath can trigger its lazy resolution. Returns null when no local path can
        /// be formed.
        /// </summary>
        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            if (string.IsNullOrEmpty(this.LocalPath))
            {
                return null;
            }

            return new FileMediaHelper(this.LocalPath).Open(mode, options);
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            if (string.IsNullOrEmpty(LocalPath))
            {
                return null;
            }

            return new FileMediaHelper(LocalPath).Get(storage, completed, userState);
        }

        /// <summary>
        /// Records the new size from the source before writing, then queues a delayed record save
        /// alongside the file write. When that save completes without being cancelled, its handler
        /// blocks on WaitDone of the write task. The write task is what gets returned, not the save
        /// task.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            if (string.IsNullOrEmpty(LocalPath))
            {
                return null;
            }

            base.Size = source.Length;

            FileMediaHelper helper = new FileMediaHelper(LocalPath);

            AsyncTask task = helper.Put(source, completed, userState);

            SyncItemCompletedHandler itemCompleted = new SyncItemCompletedHandler((sender, e) => 
            {
                if (!e.Cancelled)
                {
                    task.WaitDone();
                }
            });

            owner.Owner.Owner.AddTaskDelayCommit(GetSaveTask(itemCompleted, null));

            return task;
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            if (string.IsNullOrEmpty(LocalPath))
            {
                return null;
            }

            return new FileMediaHelper(LocalPath).GetThumbnail(storage, resolution, completed, userState);
        }

        /// <summary>
        /// Setting a thumbnail is not supported: this always throws.
        /// </summary>
        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Replaces localPath with the largest preview copy in the local temp Notes folder. It does
        /// this only when the current file is missing or empty, or when the attachment has a
        /// parent. On iOS 13.2 and later, an id whose file is absent is recomputed under
        /// Accounts/LocalAccount/. Returns true only when localPath was replaced. Callers must pass
        /// a non-null localPath, because FileInfo is built from it first.
        /// </summary>
        private bool PreviewToLocalPath()
        {
            bool ret = false;
            FileInfo fileInfo = new FileInfo(this.localPath);
            if (!fileInfo.Exists || (fileInfo.Exists && fileInfo.Length <= 0) || base.ParentId > 0)
            {
                if (this.thumbnailRecords != null)
                {
                    long maxFileLength = 0;
                    string[] exts = new string[] { "png", "jpg" };
                    foreach (BaseIOSNoteAttachmentThumbnailRecord item in this.thumbnailRecords)
                    {
                        foreach (string ext in exts)
                        {
                            string attacherPath = string.Format("Previews/{0}.{1}", item.thumbname, ext);
                            string fileId = BackupService.GetBackupFileId("AppDomainGroup-group.com.apple.notes", attacherPath);
                            fileId = PathUtils.CombineExtension(fileId, ext);
                            if (owner.Owner.Owner.Device.BaseDevice.Info.ProductVersion >= new Version(13, 2))
                            {
                                if (!File.Exists(fileId))
                                {
                                    attacherPath = string.Concat("Accounts/LocalAccount/", attacherPath);
                                    fileId = BackupService.GetBackupFileId("AppDomainGroup-group.com.apple.notes", attacherPath);
                                    fileId = PathUtils.CombineExtension(fileId, ext);
                                }
                            }
                             // Candidate location:
                             // <LocalTempPath>/<UDID>/UserDatabases/Notes/Previews/<backup
                             // id>.<ext>.
                             string test = PathUtils.Combine(new string[] { IOSConfig.LocalTempPath, this.owner.Owner.Owner.Device.BaseDevice.UDID, "UserDatabases", "Notes", "Previews", fileId });
                            fileInfo = new FileInfo(test);
                            if (fileInfo.Exists && fileInfo.Length > maxFileLength)
                            {
                                maxFileLength = fileInfo.Length;
                                this.localPath = test;
                                ret = true;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Resolved once, only while localPath is empty and Path is set. It tries the Media copy in
        /// the local temp Notes folder, then the Accounts variant on iOS 13.2 and later, then
        /// FallbackImages. The last candidate is kept even when that file does not exist, so the
        /// lookup is not repeated. A preview found afterwards overrides the path and rewrites the
        /// record's name, extension and MIME type.
        /// </summary>
        public string LocalPath
        {
            get
            {
                if (string.IsNullOrEmpty(localPath) && !string.IsNullOrEmpty(Path))
                {
                    // Strips Notes9RootPath so the remainder can be turned into a backup id for
                    // the notes domain.
                    string fileId = Path.RemoveStart(NotesBackupHandler.Notes9RootPath);
                    string fileName = BackupService.GetBackupFileId("AppDomainGroup-group.com.apple.notes", fileId);
                    fileName = PathUtils.CombineExtension(fileName, Extension);
                    localPath = PathUtils.Combine(new string[] { IOSConfig.LocalTempPath, this.owner.Owner.Owner.Device.BaseDevice.UDID, "UserDatabases", "Notes", "Media", fileName });
                    if (!File.Exists(localPath))
                    {
                        if (owner.Owner.Owner.Device.BaseDevice.Info.ProductVersion >= new Version(13, 2))
                        {
                            if (!File.Exists(fileName))
                            {
                                fileId = string.Concat("Accounts/LocalAccount/", fileId);
                                fileName = BackupService.GetBackupFileId("AppDomainGroup-group.com.apple.notes", fileId);
                                fileName = PathUtils.CombineExtension(fileName, Extension);
                                localPath = PathUtils.Combine(new string[] { IOSConfig.LocalTempPath, this.owner.Owner.Owner.Device.BaseDevice.UDID, "UserDatabases", "Notes", "Accounts", fileName });
                            }
                        }
                        // FallbackImages reuses the last computed fileName, which on iOS 13.2 and
                        // later may be the Accounts-prefixed id.
                        if (!File.Exists(localPath)) localPath = PathUtils.Combine(new string[] { IOSConfig.LocalTempPath, this.owner.Owner.Owner.Device.BaseDevice.UDID, "UserDatabases", "Notes", "FallbackImages", fileName });
                    }
                    if (!string.IsNullOrEmpty(localPath) && PreviewToLocalPath())
                    {
                        Record.FileName = UnixPath.GetFileName(localPath);
                        Record.Extension = UnixPath.GetExtensionWithoutDot(localPath);
                        Record.MimeType = MimeTypes.MimeTypeByExtension(Record.Extension);
                    }
                }
                return localPath;
            }
        }

        /// <summary>
        /// The GUID folder set by the new-attachment constructor, or the value read from a loaded
        /// record.
        /// </summary>
        public string FolderName
        {
            get
            {
                return Record.folder;
            }
        }
    }

    /// <summary>
    /// Holds one note's attachments. Each added item's id is passed to the manager's UpdateMaxId.
    /// </summary>
    internal class NoteAttachmentList : DataItemList<NoteAttachment, INoteAttachment>, INoteAttachmentList
    {
        private NoteItem owner;
        private SyncState syncState = SyncState.None;

        internal NoteAttachmentList(NoteItem owner)
        {
            this.owner = owner;
        }

        protected override void OnAddItem(NoteAttachment item)
        {
            base.OnAddItem(item);
            owner.Owner.Owner.UpdateMaxId(item.Id);
        }
        /// <summary>
        /// Returns the state to None and empties the list through ListClear.
        /// </summary>
        internal void Reset()
        {
            syncState = ZALRELIN.Device.SyncState.None;

            this.ListClear();
        }

        /// <summary>
        /// Uses the new-attachment constructor, so the item gets a fresh id and its own GUID media
        /// folder.
        /// </summary>
        public INoteAttachment Add(string fileName)
        {
            NoteAttachment item = new NoteAttachment(owner, fileName);
            base.Add(item);
            return item;
        }

        /// <summary>
        /// Linear search by id; returns null when nothing matches.
        /// </summary>
        public INoteAttachment Find(int id)
        {
            foreach (INoteAttachment item in this)
            {
                NoteAttachment attachment = (NoteAttachment)item;
                if (attachment.Id == id) return attachment;
            }
            return null;
        }


        private void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Completed)
            {
                this.syncState = SyncState.Loaded;
            }
            else
            {
                this.syncState = SyncState.LoadFailed;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return Save(completed, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);
            owner.Owner.Owner.AddTaskDelayCommit(task);
            return task;
        }

        /// <summary>
        /// Adds one child save task for each item returned by GetChanges. With no changes, the
        /// result is an empty MultiAsyncTask.
        /// </summary>
        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            foreach (NoteAttachment item in GetChanges())
            {
                task.Add((IAsyncTask)item.GetSaveTask(itemCallback, userState));
            }
            return task;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.All;
            }
        }

        public ZALRELIN.Device.SyncState SyncState
        {
            get
            {
                return this.syncState;
            }
            internal set { this.syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.LargeFile | MobileSyncSupports.SmallFile;
            }
        }

    }


    /// <summary>
    /// A notes folder whose NoteItemList is created with this folder as its owner.
    /// </summary>
    internal class NoteFolder : BaseNoteFolder<BaseIOSNoteFolderRecord>, INoteFolder
    {
        private NotesManager owner;

        /// <summary>
        /// New folder: takes its id from IncId, sets the title, and uses the LocalMedia category.
        /// </summary>
        public NoteFolder(NotesManager owner, string folderName)
        {
            this.owner = owner;
            this.items = new NoteItemList(this);
            Record.id = owner.IncId();
            Record.title = folderName;
            Record.category = ZALRELIN.Device.MediaFolderCategory.LocalMedia;
        }

        public NoteFolder(NotesManager owner, BaseIOSNoteFolderRecord record)
            : base(record)
        {
            this.owner = owner;
            this.items = new NoteItemList(this);
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);

            owner.AddTaskDelayCommit(task);

            return task;
        }

        /// <summary>
        /// The folder's own save task is added only when HasChange is true. The item list's save
        /// task is always added, with no callbacks, so note changes are saved even when the folder
        /// itself is unchanged. The caller's completed handler is passed only to
        /// NoteFolderSaveTask.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            MultiAsyncTask multiTask = new MultiAsyncTask(null, null);

            if (HasChange)
            {
                multiTask.Add(new NoteFolderSaveTask(this, completed, userState));
            }

            multiTask.Add(Items.GetSaveTask(null, null, null));

            return multiTask;
        }

        public NotesManager Owner
        {
            get { return owner; }
        }

        INoteItemList INoteFolder.Items
        {
            get { return items; }
        }

        public NoteItemList Items
        {
            get { return (NoteItemList)items; }
        }
    }

    /// <summary>
    /// Folder list. localFolderId remembers the root local-notes custom folder, which becomes the
    /// parent of folders added later.
    /// </summary>
    internal class NoteFolderList : DataItemList<NoteFolder, INoteFolder>, INoteFolderList
    {
        private NotesManager owner;
        private SyncState syncState;
        private int localFolderId = 0;


        internal NoteFolderList(NotesManager owner)
        {
            this.owner = owner;
        }

        internal void Reset()
        {
            this.syncState = SyncState.None;

            this.ListClear();
        }

        /// <summary>
        /// Only a Custom folder in the LocalNotesFolder category with ParentId 0 is recorded. If
        /// several qualify, the last one added wins.
        /// </summary>
        protected override void OnAddItem(NoteFolder item)
        {
            base.OnAddItem(item);
            if (item.Kind == MediaFolderKind.Custom && item.Category == MediaFolderCategory.LocalNotesFolder && item.ParentId == 0)
            {
                this.localFolderId = item.Id;
            }
            owner.UpdateMaxId(item.Id);
        }

        INoteFolder INoteFolderList.Add(string folderName)
        {
            return Add(folderName);
        }

        /// <summary>
        /// The folder is added first and then gets localFolderId as its parent when its ParentId is
        /// 0. If no qualifying root folder has been added yet, the parent stays 0.
        /// </summary>
        public NoteFolder Add(string folderName)
        {
            NoteFolder item = new NoteFolder(owner, folderName);
            base.Add(item);
            if(item.ParentId == 0)item.ParentId = this.localFolderId;
            return item;
        }

        /// <summary>
        /// Forces id 1 and the Custom kind before adding, so OnAddItem reports 1 to UpdateMaxId.
        /// Its category remains LocalMedia from the constructor, so it never becomes localFolderId.
        /// </summary>
        public NoteFolder AddMyPhoneFolder(string folderName)
        {
            NoteFolder item = new NoteFolder(owner, folderName);
            item.Id = 1;
            item.Kind = MediaFolderKind.Custom;
            base.Add(item);
            return item;
        }

        public INoteFolder Find(int id)
        {
            foreach (INoteFolder item in this)
            {
                NoteFolder folder = (NoteFolder)item;
                if (folder.Id == id) return folder;
            }
            return null;
        }

        /// <summary>
        /// Returns the first folder whose title equals name exactly, using ordinal, case-sensitive
        /// string equality. Returns null when there is none.
        /// </summary>
        public NoteFolder Find(string name)
        {
            foreach (INoteFolder item in this)
            {
                NoteFolder folder = (NoteFolder)item;
                if (folder.Title == name) return folder;
            }
            return null;
        }

        /// <summary>
        /// Searches every folder's notes in list order and returns the first matching id, or null.
        /// </summary>
        public INoteItem FindNoteById(int id)
        {
            foreach (INoteFolder item in this)
            {
                NoteFolder folder = (NoteFolder)item;
                foreach (NoteItem noteItem in folder.Items)
                {
                    if (noteItem.Id == id) return noteItem;
                }
            }
            return null;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            MobileSyncTask task = GetLoadTask(completed, userState);

            owner.AddTaskDelayCommit(task);

            return task;
        }

        /// <summary>
        /// OnLoad is combined before the caller's handler, so the sync state is updated before
        /// completed runs. A null completed leaves only OnLoad.
        /// </summary>
        public MobileSyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            return new NotesLoadSyncTask(this.owner, new SyncCompletedHandler(this.OnLoad) + completed, userState);
        }

        private void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Completed)
            {
                this.syncState = SyncState.Loaded;
            }
            else
            {
                this.syncState = SyncState.LoadFailed;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return Save(completed, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);
            owner.AddTaskDelayCommit(task);
            return task;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            foreach (NoteFolder item in GetChanges())
            {
                task.Add((IAsyncTask)item.GetSaveTask(itemCallback, userState));
            }
            return task;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.All;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return this.syncState;
            }
            internal set { this.syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.LargeFile | MobileSyncSupports.SmallFile;
            }
        }
    }

    /// <summary>
    /// Background task that rebuilds the manager's folders, notes and attachments from the notes
    /// database at dbPath.
    /// </summary>
    class NotesDBParseTask : AsyncTask
    {
        NotesManager owner;
        string dbPath;
        INotesDB notesDB;



        public NotesDBParseTask(NotesManager owner, string dbPath)
        {
            this.owner = owner;
            this.dbPath = dbPath;
        }

        protected override bool OnWork(object workUserState)
        {
            return LoadNoteDBInfo();
        }

        /// <summary>
        /// 加载NotesDB数据库文件
        /// </summary>
        private bool LoadNoteDBInfo()
        {
            // Holds the DataMigrator resource lock while the database is opened and parsed, and
            // the finally block releases it even if parsing throws. The notesDB field refers to
            // the database disposed by the using block once this method returns.
            bool ret = false;
            owner.Device.BaseDevice.BeginLockRes(AMDeviceResKey.DataMigrator);
            try
            {
                using (INotesDB db = (notesDB = NotesDB.GetDB(dbPath, owner.Device.BaseDevice.Info.ProductVersion)))
                {
                    // Exposed through MaxId after the task has run.
                    maxid = notesDB.GetMaxPK();
                    ret = LoadNoteFolders();
                }
            }
            finally
            {
                owner.Device.BaseDevice.EndLockRes(AMDeviceResKey.DataMigrator);
            }
            return ret;
        }

        private bool LoadNoteFolders()
        {
            // Raises the manager's id counter to the maximum primary key plus 10 before any
            // objects are built; for example, a maximum key of 57 gives UpdateMaxId(67). Existing
            // folders are then cleared.
            owner.UpdateMaxId(notesDB.GetMaxPK() + 10);
            owner.Folders.ListClear();

            foreach (var iosFolderRecord in notesDB.GetFolders())
            {
                NoteFolder folder = new NoteFolder(owner, iosFolderRecord);
                LoadFolderItems(folder);
                owner.Folders.ListAdd(folder);
                // AcceptChanges runs after the folder's notes are loaded, so a freshly loaded
                // folder does not appear in GetChanges.
                folder.AcceptChanges();
            }

            return true;
        }

        void LoadFolderItems(NoteFolder folder)
        {
            IEnumerable<BaseNoteRecord> list = notesDB.GetItems(folder);
            if (list != null)
            {
                // Attachments are loaded only for devices on iOS 9.0 or later; earlier versions
                // get notes without attachments.
                bool supportMedia = owner.Device.BaseDevice.Info.ProductVersion >= new Version(9, 0);

                foreach (var item in list)
                {
                    NoteItem noteItem = new NoteItem(folder, item);
                    if (supportMedia)
                    {
                        LoadNotesAttachments(noteItem);
                    }
                    folder.Items.ListAdd(noteItem);
                    noteItem.AcceptChanges();
                }
            }
        }

        void LoadNotesAttachments(NoteItem noteItem)
        {
            foreach (BaseIOSNoteAttachmentRecord record in notesDB.GetAttachments(noteItem))
            {
                // Thumbnail records are passed along so the constructor can fall back to the
                // largest preview image.
                NoteAttachment noteAttachment = new NoteAttachment(noteItem, record, notesDB.GetThumbnails(record));
                noteItem.Attachments.ListAdd(noteAttachment);
                noteAttachment.AcceptChanges();
            }
        }

        int maxid;
        public int MaxId
        {
            get
            {
                return maxid;
            }
        }
    }
}

/*
 * Represents one directory on the iOS device inside the editable file model. It keeps pending add,
 * delete and change state and turns that state into save tasks that call the owner's FileService.
 * It also lazily holds an IOSFileInfoList of its children. Child lookups build new
 * IOSDirectoryInfo or IOSFileInfo2 objects by joining names with UnixPath.Combine, without asking
 * the device. GetContents loads the child list and filters it by type. Saving groups this entry's
 * own task with the save task of any loaded child list, so edits below this directory go out in
 * the same batch.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class IOSDirectoryInfo : IOSFileSystemInfo, IDeviceDirectoryInfo
    {
        /// <summary>
        /// Copies the times from a listed directory record; IOSFileInfoList.LoadWorker uses this
        /// form for directories read from the device.
        /// </summary>
        public IOSDirectoryInfo(FileManager2 owner, IOSDirectoryInfo parent, IDirectoryInfo dirInfo)
            : base(owner, parent, dirInfo.FullName)
        {
            this.FileType = FileSystemType.Directory;
            this.CreationTime = dirInfo.CreationTime;
            this.LastWriteTime = dirInfo.LastWriteTime;
            this.LastAccessTime = dirInfo.LastAccessTime;
            this.Attributes |= System.IO.FileAttributes.Directory;
        }

        /// <summary>
        /// Path-only form: the times keep their defaults, so an entry built this way has no real
        /// creation time until one is set.
        /// </summary>
        public IOSDirectoryInfo(FileManager2 owner, IOSDirectoryInfo parent, String path)
            : base(owner, parent, path)
        {
            this.FileType = FileSystemType.Directory;
            this.Attributes |= System.IO.FileAttributes.Directory;
        }

        /// <summary>
        /// The group has no handlers of its own, and completion is reported per item through
        /// completed. An Unchanged entry adds no task of its own, and a child list that was never
        /// loaded adds nothing, so the result can be an empty group.
        /// </summary>
        public override AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            MultiAsyncTask Results = new MultiAsyncTask(null, null);
            AsyncTask Task;

            switch (this.ItemState)
            {
                case DataItemState.Added:
                    Task = new SyncItemAsyncTask(new AsyncTaskWorkCallback(this.AddWorker), null, null, null, completed, this);
                    Results.Add(Task);
                    break;
                case DataItemState.Deleted:
                    Task = new SyncItemAsyncTask(new AsyncTaskWorkCallback(this.DeleteWorker), null, null, null, completed, this);
                    Results.Add(Task);
                    break;
                case DataItemState.Modified:
                    Task = new SyncItemAsyncTask(new AsyncTaskWorkCallback(this.ChangeWorker), null, null, null, completed, this);
                    Results.Add(Task);
                    break;
            }

            if (this.items != null)
            {
                // The children's save task is added after this directory's own task, so a new
                // directory's creation is queued ahead of its new children.
                AsyncTask items = this.items.GetSaveTask(null, completed, userState);
                Results.Add(items);
            }

            return Results;
        }

        /// <summary>
        /// A new entry whose LinkTarget is set and differs from its own name is created as a link
        /// instead of a real directory.
        /// </summary>
        private bool AddWorker(AsyncTask task, object userState)
        {
            bool Result = true;

            if (!String.IsNullOrEmpty(this.LinkTarget) && this.LinkTarget != this.Name)
            {
                Result = owner.FileService.MakeLink(this.FullName, this.LinkTarget, this.FileType, this.LinkType);
            }
            else
            {
                string FilePath = this.FullName;
                Result = owner.FileService.CreateDirectory(FilePath);

                if (Result)
                {
                    // The result of setting the time is ignored, so only the create call decides
                    // whether the add succeeded.
                    owner.FileService.SetFileModifyTime(FilePath, this.CreationTime);
                }
            }

            return AcceptSaved(Result);
        }

        private bool DeleteWorker(AsyncTask task, object userState)
        {
            // Passes true, so the directory is removed together with everything under it.
            return AcceptSaved(owner.FileService.DeleteDirectory(this.FullName, true));
        }

        private bool ChangeWorker(AsyncTask task, object userState)
        {
            bool Result = true;
            // The old path comes from OriginalRecord because Rename must address the entry where
            // it still sits on the device.
            string FullPath = this.OriginalRecord.FullName;

            if (this.Name != this.OriginalRecord.Name)
            {
                Result = owner.FileService.Rename(FullPath, this.Name);
            }

            // The time is set after the rename, so on the entry's current path.
            if (Result && this.LastWriteTime != this.OriginalRecord.LastWriteTime)
            {
                Result = owner.FileService.SetFileModifyTime(this.FullName, this.LastWriteTime);
            }

            return AcceptSaved(Result);
        }

        /// <summary>
        /// Create and Delete act through the owner at once rather than through a save task.
        /// </summary>
        public void Create()
        {
            owner.CreateDirectory(this.FullName);
        }

        public void Delete(bool recursive)
        {
            owner.DeleteDirectory(this.FullName, recursive);
        }

        /// <summary>
        /// The name argument is passed as given and is not joined with this directory's path.
        /// </summary>
        public void MakeLink(String name, String target, FileSystemType fileType, FileLinkType linkType)
        {
            owner.FileService.MakeLink(name, target, fileType, linkType);
        }

        public FileSystemType GetItemType(String itemName)
        {
            return owner.FileService.GetItemType(UnixPath.Combine(this.FullName, itemName));
        }

        public IFileSystemInfo GetItem(String itemName, FileSystemType expectFileType)
        {
            return owner.FileService.GetItemInfo(UnixPath.Combine(this.FullName, itemName), expectFileType);
        }

        /// <summary>
        /// Only builds an object for the joined path; the device is not asked whether it exists.
        /// </summary>
        public IMutableDirectoryInfo GetDirectory(String directoryName)
        {
            return new IOSDirectoryInfo(owner, this, UnixPath.Combine(this.FullName, directoryName));
        }

        public IMutableFileInfo GetFile(String fileName)
        {
            return new IOSFileInfo2(owner, this, UnixPath.Combine(this.FullName, fileName));
        }

        IFileInfo IDirectoryProvider.GetFile(string fileName)
        {
            return this.GetFile(fileName);
        }

        IDirectoryInfo IDirectoryProvider.GetDirectory(string directoryName)
        {
            return this.GetDirectory(directoryName);
        }

        public IDeviceFileInfoList Contents
        {
            get { return this.GetContents(String.Empty); }
        }

        /// <summary>
        /// The list is created on first use and then cached, so the pattern of the first call
        /// sticks. Later calls, including Contents with its empty pattern, get the same list
        /// whatever pattern they pass.
        /// </summary>
        internal IDeviceFileInfoList GetContents(String searchPattern)
        {
            if (this.items == null)
            {
                this.items = new IOSFileInfoList(this, searchPattern);
            }

            return this.items;
        }

        /// <summary>
        /// Waits for the cached list to load, then yields only the entries whose FileType matches
        /// the options. As an iterator, it loads nothing until enumeration begins.
        /// </summary>
        public IEnumerable<IFileSystemInfo> GetContents(SearchContentOptions searchOptions)
        {
            IDeviceFileInfoList Results = this.Contents;
            IAsyncTask LoadTask = IMobileReadSyncHelper.Load((IMobileReadSync) Results, default(SyncLoadKind));

            if (LoadTask != null)
            {
                LoadTask.WaitDone();
            }

            foreach (IFileSystemInfo FileInfo in Results)
            {
                if (!SearchContentOptionsHelper.Matching(searchOptions, FileInfo.FileType))
                {
                    continue;
                }

                yield return FileInfo;
            }
        }

        #region IMutableFileSystemInfo Members

        IMutableDirectoryInfo IMutableFileSystemInfo.Parent
        {
            get { return this.Parent; }
        }

        #endregion

        /// <summary>
        /// Null until GetContents runs; GetSaveTask skips the children while it is null.
        /// </summary>
        private IOSFileInfoList items;
    }
}

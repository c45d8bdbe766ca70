/*
 * Holds the children of one device directory as a syncable list. Load lists the directory through
 * the owner's FileService on a started task, keeps the entries whose names fit the search pattern,
 * and accepts each as unchanged. The Add methods add new entries in memory only. Save collects the
 * save task of every changed entry into one group and queues it on the owner. At the end of a
 * load, the list's sync state and version are set from whether the file service was started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class IOSFileInfoList : BaseDeviceFileInfoList, IDeviceFileInfoList
    {
        /// <summary>
        /// This form always lists the device root "/" with no parent entry; with no pattern set,
        /// Load keeps every entry.
        /// </summary>
        public IOSFileInfoList(FileManager2 fileManager, String rootPath)
            : base(MobileSyncSupports.AddRange, MobileSyncMethods.Background | MobileSyncMethods.Page)
        {
            this.owner = new IOSDirectoryInfo(fileManager, null, "/");
        }

        public IOSFileInfoList(IOSDirectoryInfo owner, String searchPattern)
            : base(MobileSyncSupports.AddRange, MobileSyncMethods.Background | MobileSyncMethods.Page)
        {
            this.owner = owner;
            this.searchPattern = searchPattern;
        }

        /// <summary>
        /// Adds the entry in memory only; nothing is written to the device here.
        /// </summary>
        public IDeviceFileInfo2 AddFile(String fileName)
        {
            IOSFileInfo2 Result = new IOSFileInfo2(owner.Owner, owner, UnixPath.Combine(owner.FullName, fileName));
            this.Add(Result);
            return Result;
        }

        public IDeviceDirectoryInfo AddDirectory(String directoryName)
        {
            IOSDirectoryInfo Result = new IOSDirectoryInfo(owner.Owner, owner, UnixPath.Combine(owner.FullName, directoryName));
            this.Add(Result);
            return Result;
        }

        /// <summary>
        /// The new entry keeps its target and link type, so on save its AddWorker calls MakeLink
        /// whenever the target differs from the name.
        /// </summary>
        public IDeviceFileSystemInfo AddLink(String name, String target, FileSystemType fileType, FileLinkType linkType)
        {
            IOSFileSystemInfo Result = null;

            switch (fileType)
            {
                case FileSystemType.File:
                    Result = new IOSFileInfo2(owner.Owner, owner, UnixPath.Combine(owner.FullName, name));
                    break;

                case FileSystemType.Directory:
                    Result = new IOSDirectoryInfo(owner.Owner, owner, UnixPath.Combine(owner.FullName, name));
                    break;

                default:
                    throw new ArgumentOutOfRangeException("fileType");
            }

            if (Result != null)
            {
                Result.LinkTarget = target;
                Result.LinkType = linkType;
                this.Add(Result);
            }

            return Result;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // State is set to Started before the task begins, so callers see a load in progress at
            // once.
            this.syncState = SyncState.Started;
            AsyncTask Result = AsyncTask.NewTask(String.Empty, new AsyncTaskWorkCallback(this.LoadWorker), null, completed, userState);
            Result.Start();
            return Result;
        }

        private bool LoadWorker(AsyncTask task, object userState)
        {
            // Started is read before the listing, and that value, not the listing itself, decides
            // whether the load ends Completed or Failed.
            bool IsStarted = ((Service) owner.Owner.FileService).Started;

            IEnumerable<IFileSystemInfo> FileInfos = owner.Owner.FileService.GetFilesInfo(task, this.owner.FullName, FileSystemType.Mobile, false);
            task.OnStepChanged(0.5);
            // Old entries are cleared only after the listing has returned.
            this.ListClear();
            // The search pattern matches the entry's name, * and ? as wildcards, ignoring case; an
            // empty pattern keeps every entry.
            Regex Pattern = new Regex("^" + Regex.Escape(String.IsNullOrEmpty(searchPattern) ? "*" : searchPattern)
                .Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            
            // E.g. pattern "*.JPG" becomes ^.*\.JPG$, which matches "a.jpg" but not "a.jpg.bak".
            foreach (AFCFileSystemInfo file in FileInfos)
            {
                if (!Pattern.IsMatch(file.Name))
                {
                    continue;
                }

                IOSFileSystemInfo FileSystemInfo;

                // Only AFC directories become IOSDirectoryInfo; every other type becomes a file
                // entry.
                if (file.Type == AFCFileType.Directory)
                {
                    FileSystemInfo = new IOSDirectoryInfo(owner.Owner, owner, (IDirectoryInfo) file);
                }
                else
                {
                    FileSystemInfo = new IOSFileInfo2(owner.Owner, owner, (IFileInfo) file);
                }

                this.ListAdd(FileSystemInfo);
                // Each loaded entry is accepted right away, so it starts out with no pending edit.
                FileSystemInfo.AcceptChanges();
            }

            if (IsStarted)
            {
                this.syncState = SyncState.Completed;
                this.IncVersion();
            }
            else
            {
                this.syncState = SyncState.Failed;
            }

            // The task result mirrors the Started flag, so a load that did list entries can still
            // report failure.
            return IsStarted;
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return this.Save(completed, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
        {
            AsyncTask Task = this.GetSaveTask(completed, itemCompleted, userState);
            owner.Owner.AddTaskDelayCommit(Task);
            return Task;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
        {
            // completed belongs to the group, while itemCompleted goes to each entry's own task.
            var Tasks = new MultiAsyncTask(completed, userState);
            var FileSystemInfos = this.GetChanges();

            foreach (IOSFileSystemInfo FileSystemInfo in FileSystemInfos)
            {
                AsyncTask Task = FileSystemInfo.GetSaveTask(itemCompleted, userState);
                Tasks.Add(Task);
            }

            // Only built here; Save, or the directory save that holds it, queues it.
            return Tasks;
        }

        /// <summary>
        /// The directory whose children this list holds; new entries get it as their parent and its
        /// path as their prefix.
        /// </summary>
        private IOSDirectoryInfo owner;

        /// <summary>
        /// Used only by Load; the Add methods ignore it.
        /// </summary>
        private string searchPattern;
    }
}

/*
 * Represents one file on the iOS device in the editable file model. Pending add, delete and change
 * state becomes a single save task run through the owner's FileService. Data transfer, moving,
 * thumbnails and streams are forwarded to the FileManager2 owner by full path. Put queues an
 * upload; after a successful upload it copies the times and length from a file source and accepts
 * the changes. CopyTo copies the content through streams and then carries over the valid times.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class IOSFileInfo2 : IOSFileSystemInfo, IDeviceFileInfo2
    {
        /// <summary>
        /// Copies the length and times from a listed file record.
        /// </summary>
        public IOSFileInfo2(FileManager2 owner, IOSDirectoryInfo parent, IFileInfo fileInfo)
            : base(owner, parent, fileInfo.FullName)
        {
            this.FileType = FileSystemType.File;
            this.Length = fileInfo.Length;
            this.CreationTime = fileInfo.CreationTime;
            this.LastWriteTime = fileInfo.LastWriteTime;
            this.LastAccessTime = fileInfo.LastAccessTime;
        }

        public IOSFileInfo2(FileManager2 owner, IOSDirectoryInfo parent, String path)
            : base(owner, parent, path)
        {
            this.FileType = FileSystemType.File;
        }

        /// <summary>
        /// Returns null for an Unchanged file, while the directory always returns a group.
        /// </summary>
        public override AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            SyncItemAsyncTask Result = null;

            switch (this.ItemState)
            {
                case DataItemState.Added:
                    Result = new SyncItemAsyncTask(new AsyncTaskWorkCallback(this.AddWorker), null, null, null, completed, this);
                    break;
                case DataItemState.Deleted:
                    Result = new SyncItemAsyncTask(new AsyncTaskWorkCallback(this.DeleteWorker), null, null, null, completed, this);
                    break;
                case DataItemState.Modified:
                    Result = new SyncItemAsyncTask(new AsyncTaskWorkCallback(this.ChangeWorker), null, null, null, completed, this);
                    break;
            }

            return Result;
        }

        private bool AddWorker(AsyncTask task, object userState)
        {
            bool Result = true;

            // Only a link does device work on add. A plain new file makes no call here and returns
            // true without AcceptSaved.
            if (!String.IsNullOrEmpty(this.LinkTarget) && this.LinkTarget != this.Name)
            {
                Result = AcceptSaved(owner.FileService.MakeLink(this.FullName, this.LinkTarget, this.FileType, this.LinkType));
            }

            return Result;
        }

        private bool DeleteWorker(AsyncTask task, object userState)
        {
            return AcceptSaved(owner.FileService.DeleteFile(this.FullName));
        }

        /// <summary>
        /// Same order as for directories: the rename on the pre-rename path, then the time on the
        /// current path.
        /// </summary>
        private bool ChangeWorker(AsyncTask task, object userState)
        {
            bool Result = true;
            string FullPath = this.OriginalRecord.FullName;

            if (this.OriginalRecord.Name != this.Name)
            {
                Result = owner.FileService.Rename(FullPath, this.Name);
            }

            if (Result && this.OriginalRecord.LastWriteTime != this.LastWriteTime)
            {
                Result = owner.FileService.SetFileModifyTime(this.FullName, this.LastWriteTime);
            }

            return AcceptSaved(Result);
        }

        private void OnUploadCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Completed && this.ItemState != DataItemState.Unchanged)
            {
                this.AcceptChanges();
            }
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            // Length is set from the source before the upload runs, so it shows the new size while
            // the task is pending.
            this.Length = source.Length;
            AsyncTask Task = AsyncTask.NewTask(String.Empty, new AsyncTaskFunc<IFileProvider>(this.PutWorker), source, completed, userState);
            // The task is not started here; it is handed to the owner's delayed commit queue.
            owner.AddTaskDelayCommit(Task);
            return Task;
        }

        private bool PutWorker(AsyncTask task, IFileProvider source)
        {
            // The inner upload task from PutFile runs inside this task, and its result decides
            // whether the metadata is updated.
            bool Result = task.ExecuteTask(owner.PutFile(this.FullName, source, null, null));

            if (Result)
            {
                // Only an IFileInfo source has times to copy; any other provider keeps the Length
                // set in Put.
                IFileInfo FileSource = source as IFileInfo;

                if (FileSource != null)
                {
                    this.CreationTime = FileSource.CreationTime;
                    this.LastWriteTime = FileSource.LastWriteTime;
                    this.LastAccessTime = FileSource.LastAccessTime;
                    this.Length = FileSource.Length;
                }

                // Runs for any source type once the upload succeeds.
                this.AcceptChanges();
            }

            return Result;
        }

        public IAsyncTask Get(IFileConsumer destination, SyncCompletedHandler completed, object userState)
        {
            return owner.GetFile(this.FullName, destination, completed, userState);
        }

        public IAsyncTask MoveTo(String destFileName, bool copy, SyncCompletedHandler completed, object userState)
        {
            return owner.FileService.MoveFile(this.FullName, destFileName, copy, completed, userState);
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return owner.GetThumbnail(storage, this.FullName, resolution, completed, userState);
        }

        public System.IO.Stream OpenRead(System.IO.FileOptions options)
        {
            return this.owner.Open(this.FullName, FileStreamAccess.Read, options);
        }

        public void CopyTo(IMutableFileInfo destFileInfo, bool overwrite)
        {
            // Both streams are disposed before the times are copied to the destination.
            using (Stream destStream = IFileConsumerHelper.Create(destFileInfo))
            using (Stream stream = this.OpenRead(System.IO.FileOptions.SequentialScan))
            {
                StreamHelper.CopyTo(stream, destStream);
            }

            // Each time is copied only when it passes CheckIsValidFileTime, so an unset time here
            // leaves the destination's own value.
            if (this.CreationTime.CheckIsValidFileTime())
            {
                destFileInfo.CreationTime = this.CreationTime;
            }

            if (this.LastAccessTime.CheckIsValidFileTime())
            {
                destFileInfo.LastAccessTime = this.LastAccessTime;
            }

            if (this.LastWriteTime.CheckIsValidFileTime())
            {
                destFileInfo.LastWriteTime = this.LastWriteTime;
            }

            destFileInfo.Refresh();
        }

        #region IMutableFileSystemInfo Members

        IMutableDirectoryInfo IMutableFileSystemInfo.Parent
        {
            get { return this.Parent; }
        }

        #endregion

        #region IFileInfo Members

        /// <summary>
        /// These explicit members expose the same Parent, MimeType, IsReadOnly and Length through
        /// the read-only interfaces.
        /// </summary>
        IDirectoryInfo IFileInfo.Directory
        {
            get { return this.Parent; }
        }

        string IFileInfo.MimeType
        {
            get { return this.MimeType; }
        }

        bool IFileInfo.IsReadOnly
        {
            get { return this.IsReadOnly; }
        }

        long IFileSystemInfoLength.Length
        {
            get { return this.Length; }
        }

        #endregion

        /// <summary>
        /// Create always opens this path for writing; Open lets the caller choose the access mode.
        /// </summary>
        public Stream Create(FileOptions options)
        {
            return owner.Open(this.FullName, FileStreamAccess.Write, options);
        }

        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            return this.owner.Open(this.FullName, access, options);
        }

    }
}

/*
 * Implements the device file manager on top of an IFileSystem given at construction. Simple
 * queries and edits go straight to that file system, and listings are rebuilt as DeviceFileInfo
 * objects by looking up each returned name. Reads and writes run as AsyncExecuteTask subclasses
 * that start through a delegate's BeginInvoke and are returned at once, so callers learn the
 * outcome through the completion handler. Each task opens the device file, copies with
 * StreamProcessCopyer and calls FireComplete after both success and a caught failure. Static
 * helpers share this path, and they also offer a blocking read-to-file with a free-space check and
 * a blocking write.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    public class IOSFileManager : IFileManager
    {
        internal const string S_IFDIR="S_IFDIR";
        /// <summary>
        /// The file system that the instance members use for device access.
        /// </summary>
        IFileSystem m_fileSystem;

        internal IOSFileManager(IFileSystem fileSys)
        {
            this.m_fileSystem = fileSys;
        }
        
        #region IFileManager 成员

        public IAsyncTask WriteFile(string deviceFile, System.IO.Stream sourceStream, 
            SyncCompletedHandler completed, object userState)
        {
            // Forwards to the static helper and passes this manager as the task's sender.
            return WriteFile(m_fileSystem, deviceFile, sourceStream, completed, 
                this, userState);
        }

        public IAsyncTask ReadFile(string deviceFile, System.IO.Stream destStream, 
            SyncCompletedHandler completed, object userState)
        {
            return ReadFile(this.m_fileSystem, deviceFile, destStream, completed, 
                this, userState);
        }

        public IAsyncTask ReadFile(string deviceFile, string destFile, 
            SyncCompletedHandler completed, object userState)
        {
            return ReadFile(this.m_fileSystem, deviceFile, destFile, completed, 
                this, userState);
        }

        public bool Delete(string path)
        {
            DevFileInfo info;
            // The type picks the delete call. A path with no info, or with a type other than
            // folder or file, returns false and nothing is deleted.
            if (m_fileSystem.GetFileInfo(out info, path))
            {
                switch (info.Type)
                {
                    case FileType.Folder:
                        return m_fileSystem.DeleteDirectory(path);
                    
                    case FileType.File:
                        return m_fileSystem.DeleteFile(path);
                }
            }
            return false;
        }

        public bool Rename(string existingFileName, string fileName)
        {
            return m_fileSystem.Rename(existingFileName, fileName);
        }

        public IAsyncTask MoveFile(string srcFileName, string destFileName, 
            bool copy, SyncCompletedHandler completed, object userState)
        {            
            return new DummyAsyncTask(false, completed, userState);
        }

        public long FileSize(string path)
        {
            // A missing path reports 0, so a size of 0 does not tell an empty file from an absent
            // one.
            IDeviceFileInfo info = GetFileInfo(path);
            if (info != null)
                return info.Length;
            
            return 0;
        }

        public bool CreateDirectory(string path)
        {
            return m_fileSystem.CreateDirectory(path);
        }

        public bool DeleteDirectory(string path)
        {
            return m_fileSystem.DeleteDirectory(path);
        }

        public bool DeleteDirectory(string path, bool recursive)
        {
            return m_fileSystem.DeleteDirectory(path);
        }

        public bool Exists(string path)
        {
            if (m_fileSystem.FileExists(path))
                return true;

            if (m_fileSystem.DirectoryExists(path))
                return true;

            return false;
        }

        public string GetFileMd5(string path)
        {
            return string.Empty;
        }

        public IDeviceFileInfo GetFileInfo(string path)
        {
            DevFileInfo info;
            if (m_fileSystem.GetFileInfo(out info, path))
            {
                // HasDirs comes from listing subdirectories, so each info lookup also costs a
                // directory listing on the device.
                bool hasDirs = m_fileSystem.GetDirectories(path).Length > 0;
                return new DeviceFileInfo(info,hasDirs);
            }
            return null;
        }

        public IDeviceFileInfo[] GetFiles(string path)
        {
            List<IDeviceFileInfo> list = new List<IDeviceFileInfo>();
            string[] fileNames = m_fileSystem.GetFiles(path);
            foreach (string file in fileNames)
            {
                // A name whose info lookup fails is added as null, so the returned array can hold
                // null entries.
                list.Add(this.GetFileInfo(file));
            }

            return list.ToArray();
        }

        public IDeviceFileInfo[] GetDirectories(string path)
        {
            List<IDeviceFileInfo> list = new List<IDeviceFileInfo>();
            string[] dirNames = m_fileSystem.GetDirectories(path);
            foreach (string dir in dirNames)
            {
                list.Add(this.GetFileInfo(dir));
            }      
            return list.ToArray();
        }

        public IDeviceFileInfo[] GetFileAndDirectories(string path)
        {
            List<IDeviceFileInfo> list = new List<IDeviceFileInfo>();

            // One call lists both kinds by combining the FileType flags, then each name is looked
            // up as in GetFiles.
            string[] fileNames = m_fileSystem.GetFiles(path, FileType.File | FileType.Folder);
            foreach (string file in fileNames)
            {
                IDeviceFileInfo info = this.GetFileInfo(file);
                list.Add(info);
            }
            
            return list.ToArray();
        }

        public bool IsDirectory(string path)
        {
            DevFileInfo info;
            if (m_fileSystem.GetFileInfo(out info, path))
            {
                return info.Type == FileType.Folder;
            }

            return false;
        }

        public IAsyncTask GetThumbnail(System.IO.Stream stream, string path, Size resolution, 
            SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask Search(string path, string key, SyncCompletedHandler callback, 
            SyncPageReadHandler pageCompleted, object userState)
        {
            return null;
        }

        public System.IO.Stream Open(string deviceFile, FileStreamAccess fileAccess, FileOptions options)
        {
            // An access value not matched below leaves OpenMode.None, which is passed to the file
            // system unchanged.
            OpenMode mode = OpenMode.None;
            switch (fileAccess)
            {
                case FileStreamAccess.ReadWrite:
                    mode = OpenMode.ReadWrite;
                    break;
                case FileStreamAccess.Read:
                    mode = OpenMode.ReadOnly;
                    break;
                case FileStreamAccess.Write:
                    mode = OpenMode.WriteNew;
                    break;
            }

            return this.m_fileSystem.Open(deviceFile,mode);
        }

        #endregion

        static internal IAsyncTask ReadFile(IFileSystem m_fileSystem, string deviceFile, 
            Stream destStream, SyncCompletedHandler completed, object sender, 
            object userState)
        {
            // The task gets the caller's stream and never disposes it, so the caller keeps
            // ownership and must keep the stream open until completion.
            AsyncExecuteTask t = new ReadFileTask(m_fileSystem, deviceFile, destStream, 
                completed, sender, userState);

            VoidReturnHandler ret = new VoidReturnHandler(t.Execute);
            // BeginInvoke runs Execute on a thread-pool thread. The callback is empty and
            // completed is only the async state, because the task's OnExecute fires completion
            // itself. The task is returned before the copy finishes.
            ret.BeginInvoke(delegate(IAsyncResult r) { }, completed);
            return t;
        }

        static internal IAsyncTask ReadFile(IFileSystem m_fileSystem, string deviceFile,
            string destFile, SyncCompletedHandler completed, object sender, 
            object userState)
        {
            AsyncExecuteTask t = new ReadFile2FileTask(m_fileSystem, deviceFile, destFile,
                completed, sender, userState);

            VoidReturnHandler ret = new VoidReturnHandler(t.Execute);
            IAsyncResult res = ret.BeginInvoke(delegate(IAsyncResult r) { }, completed);
            return t;
        }

        static internal IAsyncTask WriteFile(IFileSystem m_fileSystem, string deviceFile,
            Stream sourceFile, SyncCompletedHandler completed, object sender,
            object userState)
        {
            AsyncExecuteTask t = new WriteFileTask(m_fileSystem, deviceFile, sourceFile,
                completed, sender, userState);

            VoidReturnHandler ret = new VoidReturnHandler(t.Execute);
            IAsyncResult res = ret.BeginInvoke(delegate(IAsyncResult r) { }, completed);

            return t;
        }

        #region ReadFile

        static internal bool ReadFile(IFileSystem m_fileSystem,
            string deviceFile, string destFile, IProgress progress)
        {
            try
            {
                // The destination folder is created first so that File.Create below does not fail
                // on a missing directory.
                string destPath = Path.GetDirectoryName(destFile);
                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }

                try
                {
                    //-----获得磁盘剩余空间(该方法只对Windows操作系统有效)
                    using (Stream devReadStream = m_fileSystem.Open(deviceFile, OpenMode.ReadOnly))
                    {
                        // Free space is compared with the device file's length before anything is
                        // written, so a failed check leaves no partial file.
                        DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(destFile));
                        //-----判断磁盘剩余空间是否足够
                        if (driveInfo.AvailableFreeSpace < devReadStream.Length)
                        {
                            // With too little space, progress is marked failed with an error code
                            // and text, and the copy is skipped.
                            progress.ErrorCode |= 257;
                            progress.ErrorText = "Disk not no enough space";
                            progress.SyncResult = SyncResult.Failed;
                        }
                        else
                        {
                            using (FileStream destFileStream = File.Create(destFile))
                            {
                                StreamProcessCopyer copyer = new StreamProcessCopyer(
                                    devReadStream, destFileStream, progress, null, 65536, false);
                                copyer.Excute();
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // A failure while opening, checking or copying is recorded on progress and
                    // does not propagate.
                    progress.ErrorText = e.Message;
                    progress.SyncResult = SyncResult.Failed;
                }
                // Completion fires after both a finished copy and a caught failure in the inner
                // block.
                progress.FireComplete();

                // The result is whatever SyncResult the copy or the error handling left on
                // progress.
                return (progress.SyncResult == SyncResult.Succeed);
            }
            catch
            {
                // Catches failures outside the copy block, such as creating the destination
                // folder, and reports them only as false.
                return false;
            }

        }


        #endregion

        static internal bool WriteFile(IFileSystem m_fileSystem,
            string deviceFile, Stream sourceStream)
        {            
            // This blocking write has no catch, so exceptions from opening or copying reach the
            // caller. The device stream is disposed either way, while sourceStream is left open.
            using (Stream destStream = m_fileSystem.Open(
                deviceFile, OpenMode.WriteNew))
            {                
                    // A new Progress is used only to read the copy's final result.
                    Progress progress = new Progress();
                    StreamProcessCopyer copyer = new StreamProcessCopyer(sourceStream, 
                        destStream, progress, null, 65536);
                    copyer.Excute();
                    return (progress.SyncResult == SyncResult.Succeed);
            }
        }

        /// <summary>
        /// Copies a device file into a stream that the caller supplies, on the worker thread.
        /// </summary>
        private class ReadFileTask : AsyncExecuteTask
        {
            private IFileSystem m_fileSystem;
            private string m_deviceFile;
            private Stream m_destStream;

            public ReadFileTask(IFileSystem fileSystem, string deviceFile, Stream destStream,
                SyncCompletedHandler completed, object sender, object userState)
                : base(sender, userState, completed)
            {
                this.m_fileSystem = fileSystem;
                this.m_deviceFile = deviceFile;
                this.m_destStream = destStream;
            }

            protected override void OnExecute()
            {
                // A missing file is reported with an error text before any stream is opened.
                // Completion fires here because the method returns early.
                if (!m_fileSystem.FileExists(m_deviceFile))
                {
                    m_syncResult = SyncResult.Failed;
                    m_errorText = string.Format("File : {0} do not Exsist", m_deviceFile);
                    FireComplete();
                    return;
                }

                try
                {
                    using (Stream devReadStream = m_fileSystem.Open(m_deviceFile, OpenMode.ReadOnly))
                    {
                        StreamProcessCopyer copyer = new StreamProcessCopyer(devReadStream,
                            m_destStream, this, null, 65536, false);
                        copyer.Excute();
                    }
                }
                catch
                {
                    // An exception marks the task failed without setting an error text.
                    m_syncResult = SyncResult.Failed;
                }
                // Reached after both success and a caught failure, so both end with a completion.
                FireComplete();
            }
        }

        /// <summary>
        /// Copies a device file to a local file path on the worker thread.
        /// </summary>
        private class ReadFile2FileTask : AsyncExecuteTask
        {
            private IFileSystem m_fileSystem;
            private string m_deviceFile;
            private string m_destFile;

            public ReadFile2FileTask(IFileSystem fileSystem, string deviceFile, string destFile,
                SyncCompletedHandler completed, object sender, object userState)
                : base(sender, userState, completed)
            {
                this.m_fileSystem = fileSystem;
                this.m_deviceFile = deviceFile;
                this.m_destFile = destFile;
            }

            protected override void OnExecute()
            {
                if (!m_fileSystem.FileExists(m_deviceFile))
                {
                    m_syncResult = SyncResult.Failed;
                    m_errorText = string.Format("File : {0} do not Exsist", m_deviceFile);
                    FireComplete();
                    return;
                }

                try
                {
                    // The local file is created or truncated before the device file is opened, so
                    // a failed open still leaves an empty local file. FileShare.Read lets others
                    // read it during the copy.
                    using (FileStream destFileStream = new FileStream(m_destFile, FileMode.Create,
                        FileAccess.Write, FileShare.Read))
                    {
                        using (Stream devReadStream = m_fileSystem.Open(m_deviceFile, OpenMode.ReadOnly))
                        {
                            StreamProcessCopyer copyer = new StreamProcessCopyer(devReadStream,
                                destFileStream, this, null, 65536, false);
                            copyer.Excute();
                        }
                    }
                }
                catch
                {
                    m_syncResult = SyncResult.Failed;
                }
                FireComplete();
            }
        }

        /// <summary>
        /// Copies a stream that the caller supplies into a device file opened in WriteNew mode. The
        /// source stream stays open for the caller.
        /// </summary>
        private class WriteFileTask : AsyncExecuteTask
        {
            private IFileSystem m_fileSystem;
            private string m_deviceFile;
            private Stream m_sourceStream;

            public WriteFileTask(IFileSystem fileSystem, string deviceFile, Stream sourceStream,
                SyncCompletedHandler completed, object sender, object userState)
                : base(sender, userState, completed)
            {
                this.m_fileSystem = fileSystem;
                this.m_deviceFile = deviceFile;
                this.m_sourceStream = sourceStream;
            }

            protected override void OnExecute()
            {
                // There is no existence check here. Open or copy failures only set the failed
                // result, and completion fires afterwards.
                try
                {
                    using (Stream destStream = m_fileSystem.Open(m_deviceFile, OpenMode.WriteNew))
                    {
                        StreamProcessCopyer copyer = new StreamProcessCopyer(m_sourceStream,
                            destStream, this, null, 65536, false);
                        copyer.Excute();
                    }
                }
                catch
                {
                    this.SyncResult = SyncResult.Failed;
                }
                FireComplete();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;

using ZALRELIN.Common;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Interop;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The device's media file system over the AFC service (com.apple.afc): listing, file
    /// details, streams, copies to and from the computer, and path operations. The AFC connection
    /// is opened on the started service and closed when it stops. Device paths use '/'.
    /// </summary>
    public class AFCFileService : Service, IFileService
    {
        public const string ServiceName = "com.apple.afc";

        /// <summary>
        /// Size of the chunks a copy reads and writes.
        /// </summary>
        private const int CopyBufferSize = 64 * 1024;

        public AFCFileService(AMDevice device)
            : base(device, ServiceName)
        {
        }

        /// <summary>
        /// An AFC connection opened on another service that vends one (house_arrest).
        /// </summary>
        protected AFCFileService(AMDevice device, string serviceName)
            : base(device, serviceName)
        {
        }

        #region Start/Stop

        /// <summary>
        /// Opens the AFC connection on the started service. When it cannot be opened the service
        /// is stopped again, so Started stays false.
        /// </summary>
        protected override void OnStarted()
        {
            IntPtr conn;
            int ret = AppleMobileDevice.AFCConnectionOpen(this.Handle, 0, out conn);
            if (ret != 0 || conn == IntPtr.Zero)
            {
                Loger.WriteLine(string.Format("AFCConnectionOpen failed, Error Code = {0}", ret), LogLevel.Error);
                Stop();
                return;
            }
            afcHandle = conn;
        }

        /// <summary>
        /// Fails the queued receive tasks and closes the AFC connection; files still open on it
        /// become invalid.
        /// </summary>
        protected override void OnStoped()
        {
            TransferChannel channel = receiveChannel;
            if (channel != null)
            {
                receiveChannel = null;
                channel.Dispose();
            }
            IntPtr conn = afcHandle;
            afcHandle = IntPtr.Zero;
            if (conn != IntPtr.Zero)
            {
                AppleMobileDevice.AFCConnectionClose(conn);
            }
        }

        #endregion

        /// <summary>
        /// The native AFC connection; zero while the service is not started.
        /// </summary>
        internal IntPtr AFCHandle
        {
            get { return afcHandle; }
        }

        #region Details

        /// <summary>
        /// Reads the AFC details of a path (st_size, st_ifmt, st_mtime, st_birthtime, LinkTarget,
        /// ... as strings). infoOut is null unless the result is Success.
        /// </summary>
        public AppleMobileDevice.AFCErrorCode GetFileInfoInternal(string path, out NSDictionary infoOut)
        {
            infoOut = null;
            IntPtr conn = afcHandle;
            if (conn == IntPtr.Zero)
            {
                return AppleMobileDevice.AFCErrorCode.InvalidArgument;
            }
            IntPtr list;
            AppleMobileDevice.AFCErrorCode ret = AppleMobileDevice.AFCFileInfoOpen(conn, path, out list);
            if (ret != AppleMobileDevice.AFCErrorCode.Success)
            {
                return ret;
            }
            NSDictionary dict = new NSDictionary();
            if (list != IntPtr.Zero)
            {
                try
                {
                    string key, value;
                    while (AppleMobileDevice.AFCKeyValueRead(list, out key, out value) == 0 && key != null)
                    {
                        dict[key] = value;
                    }
                }
                finally
                {
                    AppleMobileDevice.AFCKeyValueClose(list);
                }
            }
            infoOut = dict;
            return ret;
        }

        /// <summary>
        /// The details of a path; the result is never null, and Exists tells whether the path is
        /// there (a missing path gives a file entry that can still be created).
        /// </summary>
        public AFCFileInfo GetFileInfo(string path)
        {
            NSDictionary info;
            GetFileInfoInternal(path, out info);
            return new AFCFileInfo(this, path, info);
        }

        /// <summary>
        /// Normal for a regular file, Directory for a folder, Unknown for a link or a missing path.
        /// </summary>
        public AFCFileType GetFileType(string path)
        {
            NSDictionary info;
            if (GetFileInfoInternal(path, out info) == AppleMobileDevice.AFCErrorCode.Success)
            {
                return AFCFileSystemInfo.ToAFCFileType(info.TryGetValue("st_ifmt", string.Empty));
            }
            return AFCFileType.Unknown;
        }

        /// <summary>
        /// File, Directory or Link; Unknown when the path does not exist.
        /// </summary>
        public FileSystemType GetItemType(string path)
        {
            NSDictionary info;
            if (GetFileInfoInternal(path, out info) == AppleMobileDevice.AFCErrorCode.Success)
            {
                return AFCFileSystemInfo.ToFileSystemType(info.TryGetValue("st_ifmt", string.Empty));
            }
            return FileSystemType.Unknown;
        }

        /// <summary>
        /// The entry at path, a directory entry when the device has a folder there (or, for a
        /// missing path, when a directory is expected) and a file entry otherwise.
        /// </summary>
        public IFileSystemInfo GetItemInfo(string path, FileSystemType expectFileType)
        {
            NSDictionary info;
            GetFileInfoInternal(path, out info);
            return AFCFileSystemInfo.Create(this, path, info, expectFileType);
        }

        /// <summary>
        /// True for an existing entry that is not a folder.
        /// </summary>
        public bool FileExists(string path)
        {
            NSDictionary info;
            if (GetFileInfoInternal(path, out info) == AppleMobileDevice.AFCErrorCode.Success)
            {
                return info.TryGetValue("st_ifmt", string.Empty) != "S_IFDIR";
            }
            return false;
        }

        public bool DirectoryExists(string path)
        {
            return GetFileType(path) == AFCFileType.Directory;
        }

        /// <summary>
        /// The size in bytes; 0 when the path cannot be read.
        /// </summary>
        public long GetFileLength(string path)
        {
            NSDictionary info;
            if (GetFileInfoInternal(path, out info) == AppleMobileDevice.AFCErrorCode.Success)
            {
                long length;
                if (long.TryParse(info.TryGetValue("st_size", string.Empty), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out length))
                {
                    return length;
                }
            }
            return 0;
        }

        /// <summary>
        /// The hash of the file's content as lowercase hex (Md5, Sha1, Sha256, Sha384, Sha512);
        /// null when the file cannot be read or the algorithm is none of these.
        /// </summary>
        public string GetFileHash(string path, HashAlgorithmType algorithmType)
        {
            HashAlgorithm algorithm;
            switch (algorithmType)
            {
                case HashAlgorithmType.Md5:
                    algorithm = MD5.Create();
                    break;
                case HashAlgorithmType.Sha1:
                    algorithm = SHA1.Create();
                    break;
                case HashAlgorithmType.Sha256:
                    algorithm = SHA256.Create();
                    break;
                case HashAlgorithmType.Sha384:
                    algorithm = SHA384.Create();
                    break;
                case HashAlgorithmType.Sha512:
                    algorithm = SHA512.Create();
                    break;
                default:
                    return null;
            }
            using (algorithm)
            {
                if (!FileExists(path))
                {
                    return null;
                }
                byte[] hash;
                using (Stream stream = OpenRead(path))
                {
                    hash = algorithm.ComputeHash(stream);
                }
                StringBuilder text = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    text.Append(b.ToString("x2"));
                }
                return text.ToString();
            }
        }

        /// <summary>
        /// The device's modification time of a path (st_mtime, nanoseconds since 1970) as local
        /// time; default(DateTime) when the path cannot be read.
        /// </summary>
        public DateTime GetFileModifyTime(string path)
        {
            NSDictionary info;
            long nanoseconds;
            if (GetFileInfoInternal(path, out info) == AppleMobileDevice.AFCErrorCode.Success
                && long.TryParse(info.TryGetValue("st_mtime", string.Empty), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out nanoseconds))
            {
                return DateTimeUtils.DateTimeFrom1970(nanoseconds / 1000000000.0);
            }
            return default(DateTime);
        }

        /// <summary>
        /// Sets the device's modification time of a path (AFC keeps no settable creation time).
        /// </summary>
        public bool SetFileModifyTime(string path, DateTime time)
        {
            IntPtr conn = afcHandle;
            if (conn == IntPtr.Zero)
            {
                return false;
            }
            double seconds = DateTimeUtils.ToEpoch1970(time);
            if (seconds < 0)
            {
                return false;
            }
            ulong nanoseconds = (ulong)(seconds * 1000000000.0);
            using (CFString cfPath = new CFString(path))
            {
                IntPtr operation = AppleMobileDevice.AFCOperationCreateSetModTime(IntPtr.Zero, cfPath.typeRef, nanoseconds, IntPtr.Zero);
                if (operation == IntPtr.Zero)
                {
                    return false;
                }
                try
                {
                    return AppleMobileDevice.AFCConnectionProcessOperation(conn, operation, 0) == AppleMobileDevice.AFCErrorCode.Success
                        && AppleMobileDevice.AFCOperationGetResultStatus(operation) == AppleMobileDevice.AFCErrorCode.Success;
                }
                finally
                {
                    NativeMethods.CFRelease(operation);
                }
            }
        }

        #endregion

        #region Listing

        /// <summary>
        /// The names in a folder as the device lists them, "." and ".." included.
        /// </summary>
        public bool ReadContents(string path, out ICollection<string> names)
        {
            names = null;
            IntPtr conn = afcHandle;
            if (conn == IntPtr.Zero)
            {
                return false;
            }
            IntPtr dir;
            if (AppleMobileDevice.AFCDirectoryOpen(conn, path, out dir) != AppleMobileDevice.AFCErrorCode.Success)
            {
                return false;
            }
            List<string> list = new List<string>();
            try
            {
                string name;
                while (AppleMobileDevice.AFCDirectoryRead(conn, dir, out name) == AppleMobileDevice.AFCErrorCode.Success && name != null)
                {
                    list.Add(name);
                }
            }
            finally
            {
                AppleMobileDevice.AFCDirectoryClose(conn, dir);
            }
            names = list;
            return true;
        }

        /// <summary>
        /// Full paths of the regular files directly in a folder; empty when it cannot be listed.
        /// </summary>
        public ICollection<string> GetFiles(string path)
        {
            return GetFiles(path, AFCFileType.File);
        }

        /// <summary>
        /// Full paths of the entries directly in a folder whose type is fileType (Unknown lists
        /// every entry); empty when the folder cannot be listed.
        /// </summary>
        public ICollection<string> GetFiles(string path, AFCFileType fileType)
        {
            List<string> result = new List<string>();
            ICollection<string> names;
            if (ReadContents(path, out names))
            {
                foreach (string name in names)
                {
                    if (string.IsNullOrEmpty(name) || name == "." || name == "..")
                    {
                        continue;
                    }
                    string fullPath = UnixPath.Combine(path, name);
                    if (fileType == AFCFileType.Unknown || GetFileType(fullPath) == fileType)
                    {
                        result.Add(fullPath);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Full paths of the folders directly in a folder.
        /// </summary>
        public ICollection<string> GetDirectories(string path)
        {
            return GetFiles(path, AFCFileType.Directory);
        }

        /// <summary>
        /// The entries of a folder as AFC entries (AFCFileInfo / AFCDirectoryInfo). fileType
        /// File or Directory keeps only that kind, any other value (Mobile) keeps all; with
        /// recursive set the sub-folders are walked too. Stops early when the task is cancelled.
        /// </summary>
        public IEnumerable<IFileSystemInfo> GetFilesInfo(AsyncTask task, string path, FileSystemType fileType, bool recursive)
        {
            List<IFileSystemInfo> result = new List<IFileSystemInfo>();
            CollectFilesInfo(task, path, fileType, recursive, result);
            return result;
        }

        private void CollectFilesInfo(AsyncTask task, string path, FileSystemType fileType, bool recursive, List<IFileSystemInfo> result)
        {
            ICollection<string> names;
            if (!ReadContents(path, out names))
            {
                return;
            }
            foreach (string name in names)
            {
                if (task != null && task.IsCancelled)
                {
                    return;
                }
                if (string.IsNullOrEmpty(name) || name == "." || name == "..")
                {
                    continue;
                }
                string fullPath = UnixPath.Combine(path, name);
                NSDictionary info;
                if (GetFileInfoInternal(fullPath, out info) != AppleMobileDevice.AFCErrorCode.Success)
                {
                    continue;
                }
                AFCFileSystemInfo item = AFCFileSystemInfo.Create(this, fullPath, info, FileSystemType.File);
                bool isDirectory = item.Type == AFCFileType.Directory;
                bool keep = (fileType != FileSystemType.File && fileType != FileSystemType.Directory)
                    || (fileType == FileSystemType.Directory) == isDirectory;
                if (keep)
                {
                    result.Add(item);
                }
                if (recursive && isDirectory)
                {
                    CollectFilesInfo(task, fullPath, fileType, true, result);
                }
            }
        }

        #endregion

        #region Path operations

        public bool CreateDirectory(string path)
        {
            IntPtr conn = afcHandle;
            return conn != IntPtr.Zero && AppleMobileDevice.AFCDirectoryCreate(conn, path) == AppleMobileDevice.AFCErrorCode.Success;
        }

        /// <summary>
        /// Removes a file (or a link); false when it is missing or cannot be removed.
        /// </summary>
        public bool DeleteFile(string path)
        {
            IntPtr conn = afcHandle;
            return conn != IntPtr.Zero && AppleMobileDevice.AFCRemovePath(conn, path) == AppleMobileDevice.AFCErrorCode.Success;
        }

        /// <summary>
        /// Removes a folder with everything in it.
        /// </summary>
        public bool DeleteDirectory(string path)
        {
            return DeleteDirectory(path, true);
        }

        /// <summary>
        /// Removes a folder; without recursive only an empty folder can go. False when the folder
        /// is missing or something in it could not be removed.
        /// </summary>
        public bool DeleteDirectory(string path, bool recursive)
        {
            if (recursive)
            {
                ICollection<string> names;
                if (!ReadContents(path, out names))
                {
                    return false;
                }
                foreach (string name in names)
                {
                    if (string.IsNullOrEmpty(name) || name == "." || name == "..")
                    {
                        continue;
                    }
                    string fullPath = UnixPath.Combine(path, name);
                    if (GetFileType(fullPath) == AFCFileType.Directory)
                    {
                        DeleteDirectory(fullPath, true);
                    }
                    else
                    {
                        DeleteFile(fullPath);
                    }
                }
            }
            return DeleteFile(path);
        }

        /// <summary>
        /// Renames or moves an entry. A new name without '/' stays in the folder of the old path
        /// ("a/b.txt", "c.txt" gives "a/c.txt"); otherwise it is the new full path.
        /// </summary>
        public bool Rename(string path, string newName)
        {
            IntPtr conn = afcHandle;
            if (conn == IntPtr.Zero || string.IsNullOrEmpty(newName))
            {
                return false;
            }
            string newPath = newName.IndexOf('/') < 0 ? UnixPath.Combine(UnixPath.GetDirectoryName(path), newName) : newName;
            return AppleMobileDevice.AFCRenamePath(conn, path, newPath) == AppleMobileDevice.AFCErrorCode.Success;
        }

        /// <summary>
        /// Makes name a link to target (the file type of the entry is not needed by AFC).
        /// </summary>
        public bool MakeLink(string name, string target, FileSystemType fileType, FileLinkType linkType)
        {
            IntPtr conn = afcHandle;
            return conn != IntPtr.Zero && AppleMobileDevice.AFCLinkPath(conn, (long)linkType, target, name) == AppleMobileDevice.AFCErrorCode.Success;
        }

        #endregion

        #region Streams

        /// <summary>
        /// Opens a device file: Read needs an existing file, Write creates or empties it,
        /// ReadWrite keeps an existing file and creates a missing one.
        /// </summary>
        public Stream Open(string path, FileStreamAccess fileAccess, FileOptions options)
        {
            switch (fileAccess)
            {
                case FileStreamAccess.Read:
                    return Open(path, AFCFileMode.ReadOnly);
                case FileStreamAccess.Write:
                    return Open(path, AFCFileMode.WriteNew);
                default:
                    return Open(path, FileExists(path) ? AFCFileMode.ReadWrite : AFCFileMode.FopenWR);
            }
        }

        public IOSFileStream Open(string path, AFCFileMode mode)
        {
            return new IOSFileStream(this, path, mode);
        }

        public IOSFileStream OpenRead(string path)
        {
            return Open(path, AFCFileMode.ReadOnly);
        }

        /// <summary>
        /// Creates (or empties) a device file for writing, and its folder when missing.
        /// </summary>
        public IOSFileStream Create(string path)
        {
            return Open(path, AFCFileMode.WriteNew);
        }

        /// <summary>
        /// Reads a plist file of the device (binary or XML); null when it is missing.
        /// </summary>
        public NSPropertyList ReadPlistFile(string path)
        {
            if (!FileExists(path))
            {
                return null;
            }
            using (Stream stream = OpenRead(path))
            {
                return NSPropertyList.FromStream(stream);
            }
        }

        #endregion

        #region Transfers

        /// <summary>
        /// A task (not started) that uploads the provider's content to destPath.
        /// </summary>
        public AsyncTask PutFile(string destPath, IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask<IFileProvider>("PutFile", (task, provider) =>
            {
                using (Stream src = provider.OpenRead(FileOptions.SequentialScan))
                {
                    return Upload(task, src, provider.Length, destPath);
                }
            }, source, completed, userState);
        }

        public AsyncTask PutFile(string destPath, IFileProvider source)
        {
            return PutFile(destPath, source, null, null);
        }

        /// <summary>
        /// A task (not started) that uploads a local file to destPath.
        /// </summary>
        public AsyncTask PutFile(string destPath, string localPath, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask<string>("PutFile", (task, local) =>
            {
                using (Stream src = new FileStream(local, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, CopyBufferSize, FileOptions.SequentialScan))
                {
                    return Upload(task, src, src.Length, destPath);
                }
            }, localPath, completed, userState);
        }

        /// <summary>
        /// A task (not started) that downloads a device file into the consumer.
        /// </summary>
        public AsyncTask GetFile(string devicePath, IFileConsumer destination, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask<IFileConsumer>("GetFile", (task, consumer) => Download(task, devicePath, consumer), destination, completed, userState);
        }

        /// <summary>
        /// A task (not started) that downloads a device file to a local path; a failed or
        /// cancelled download leaves no local file.
        /// </summary>
        public AsyncTask GetFile(string devicePath, string localPath, SyncCompletedHandler completed, object userState)
        {
            return GetFileTask(devicePath, localPath, completed, userState);
        }

        public AsyncTask GetFileTask(string devicePath, string localPath, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask<string>("GetFile", (task, local) =>
            {
                MutableFileInfo localFile = new MutableFileInfo(local);
                bool ok = false;
                try
                {
                    ok = Download(task, devicePath, localFile);
                }
                finally
                {
                    if (!ok)
                    {
                        localFile.Delete();
                    }
                }
                return ok;
            }, localPath, completed, userState);
        }

        /// <summary>
        /// A task (not started) that copies the backup's copy of a file when there is one, and
        /// the device file otherwise.
        /// </summary>
        public AsyncTask GetBackupFile(string backupFile, string deviceFile, IFileConsumer destination, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask<IFileConsumer>("GetBackupFile", (task, consumer) =>
            {
                if (!string.IsNullOrEmpty(backupFile) && File.Exists(backupFile))
                {
                    using (Stream src = new FileStream(backupFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, CopyBufferSize, FileOptions.SequentialScan))
                    using (Stream dest = consumer.Create(FileOptions.SequentialScan))
                    {
                        return CopyStream(task, src, dest, src.Length);
                    }
                }
                return Download(task, deviceFile, consumer);
            }, destination, completed, userState);
        }

        /// <summary>
        /// Moves (or, with copy set, copies) a device file to another device path. The task is
        /// started; a failed copy removes the partial destination.
        /// </summary>
        public IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState)
        {
            AsyncTask result = AsyncTask.NewTask("MoveFile", task =>
            {
                if (!copy)
                {
                    return Rename(srcFileName, destFileName);
                }
                return CopyFile(task, srcFileName, destFileName);
            }, completed, userState);
            result.Start();
            return result;
        }

        /// <summary>
        /// Copies a device file to another device path within the running task (cancelled with
        /// it); a failed copy removes the partial destination.
        /// </summary>
        public bool Copy(IAsyncTaskExecution parentTask, string srcPath, string destPath)
        {
            return CopyFile(parentTask, srcPath, destPath);
        }

        /// <summary>
        /// Queues a task on this service's receive channel: the queued tasks run one after the
        /// other on the channel's thread; they fail when the service stops.
        /// </summary>
        public void AddReceiveTask(ZALRELIN.Device.IOS.Protocols.TransferTask task)
        {
            TransferChannel channel;
            lock (channelSync)
            {
                if (receiveChannel == null)
                {
                    receiveChannel = new TransferChannel(this, "AFC Receive");
                }
                channel = receiveChannel;
            }
            channel.Add(task);
        }

        private bool CopyFile(IAsyncTaskExecution task, string srcPath, string destPath)
        {
            bool ok = false;
            try
            {
                using (Stream src = OpenRead(srcPath))
                using (Stream dest = Create(destPath))
                {
                    ok = CopyStream(task, src, dest, src.Length);
                }
            }
            finally
            {
                if (!ok)
                {
                    DeleteFile(destPath);
                }
            }
            return ok;
        }

        private bool Upload(AsyncTask task, Stream source, long length, string destPath)
        {
            bool ok = false;
            try
            {
                using (Stream dest = Create(destPath))
                {
                    ok = CopyStream(task, source, dest, length);
                }
            }
            finally
            {
                if (!ok)
                {
                    DeleteFile(destPath);
                }
            }
            return ok;
        }

        private bool Download(AsyncTask task, string devicePath, IFileConsumer consumer)
        {
            if (!FileExists(devicePath))
            {
                throw new MobileFileNotFoundException(devicePath);
            }
            using (Stream src = OpenRead(devicePath))
            using (Stream dest = consumer.Create(FileOptions.SequentialScan))
            {
                return CopyStream(task, src, dest, src.Length);
            }
        }

        /// <summary>
        /// Copies in chunks, reporting the percentage done to the task; false when the task is
        /// cancelled or a write is refused.
        /// </summary>
        private static bool CopyStream(IAsyncTaskExecution task, Stream source, Stream dest, long length)
        {
            byte[] buffer = new byte[CopyBufferSize];
            AsyncTask progressTask = task as AsyncTask;
            long done = 0;
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                if (task != null && task.IsCancelled)
                {
                    return false;
                }
                dest.Write(buffer, 0, read);
                done += read;
                if (progressTask != null && length > 0)
                {
                    progressTask.OnProgress((int)Math.Min(100, done * 100 / length));
                }
            }
            dest.Flush();
            return task == null || !task.IsCancelled;
        }

        #endregion

        /// <summary>
        /// A transfer that works on this file service, run on its receive channel
        /// (<see cref="AddReceiveTask"/>) or on its own.
        /// </summary>
        public class TransferTask : ZALRELIN.Device.IOS.Protocols.TransferTask
        {
            public TransferTask(AFCFileService fileService, SyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.fileService = fileService;
            }

            protected AFCFileService FileService
            {
                get { return fileService; }
            }

            private readonly AFCFileService fileService;
        }

        private IntPtr afcHandle;
        private TransferChannel receiveChannel;
        private readonly object channelSync = new object();
    }
}

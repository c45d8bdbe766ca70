/*
 * Implements device file management by passing nearly every call to the AFC file service of the
 * connected device, which is looked up again on each use. Listing methods read a directory's raw
 * names and skip empty, "." and ".." entries. They join each name with the Unix-style path helper
 * and fetch per-entry attributes, dropping any entry whose lookup fails. Open with a backup path
 * checks a local copy first and falls back to the device. Put, get and search methods start their
 * tasks before returning them.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Security.Authentication;
    using ZALRELIN.Device;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Serialization;

    internal class FileManager : IFileManager, IMobileResManager
    {
        private IOSDevice device;

        internal FileManager(IOSDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// 保存文件到手机
        /// </summary>
        public IAsyncTask PutFile(string destPath, IFileProvider sourceStream, SyncCompletedHandler completed, object userState)
        {
            // The task is started here, before it is returned to the caller.
            var at = FileService.PutFile(destPath, sourceStream, completed, userState);
            at.Start();
            return at;
        }

        /// <summary>
        /// 下载文件到本地
        /// </summary>
        public IAsyncTask GetFile(string deviceFile, IFileConsumer destStream,
            SyncCompletedHandler completed, object userState)
        {
            var at = FileService.GetFile(deviceFile, destStream, completed, userState);
            at.Start();
            return at;
        }
        /// <summary>
        /// Follows the same pattern as GetFile, with the backup path passed to the service
        /// alongside the device path.
        /// </summary>
        public IAsyncTask GetBackupFile(string backupFile, string deviceFile, IFileConsumer destStream, SyncCompletedHandler completed, object userState)
        {
            var at = FileService.GetBackupFile(backupFile, deviceFile, destStream, completed, userState);
            at.Start();
            return at;
        }

        /// <summary>
        /// 以指定的访问模式打开指定路径处的文件
        /// </summary>
        public Stream Open(string deviceFile, FileStreamAccess fileAccess, FileOptions options)
        {
            return FileService.Open(deviceFile, fileAccess, options);
        }

        /// <summary>
        /// An existing local backup file is used first. The call goes to the device only when
        /// backupFile is empty or missing, or when the access mode is not one that OpenBackupFile
        /// handles.
        /// </summary>
        public Stream Open(string backupFile, string deviceFile, FileStreamAccess fileAccess, System.IO.FileOptions options)
        {
            if (!string.IsNullOrEmpty(backupFile))
            {
                var rlt = OpenBackupFile(backupFile, fileAccess, options);
                if (rlt != null)
                {
                    return rlt;
                }
            }
            return FileService.Open(deviceFile, fileAccess, options);
        }
        /// <summary>
        /// Works only on a backup file that already exists; otherwise returns null. Write goes
        /// through Create, which truncates the existing file to zero length. Read opens it
        /// read-only and ReadWrite opens it in place. Any other access value also returns null.
        /// </summary>
        public Stream OpenBackupFile(string backupFile, FileStreamAccess fileAccess, System.IO.FileOptions options)
        {
            var file = new FileInfo(backupFile);
            if (file.Exists)
            {
                switch (fileAccess)
                {
                    case FileStreamAccess.Write:
                        return file.Create();
                    case FileStreamAccess.Read:
                        return file.OpenRead();
                    case FileStreamAccess.ReadWrite:
                        return file.Open(FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                }
            }
            return null;
        }

        /// <summary>
        /// Chooses the delete call by entry type: normal files are deleted as files, and
        /// directories are deleted recursively with their contents. A missing path, a failed lookup
        /// or any other entry type returns false without deleting anything.
        /// </summary>
        public bool Delete(string path)
        {
            var info = FileService.GetFileInfo(path);
            if (info != null && info.Exists)
            {
                switch (info.Type)
                {
                    case AFCFileType.Normal:
                        return FileService.DeleteFile(path);
                    case AFCFileType.Directory:
                        return FileService.DeleteDirectory(path, true);
                }
            }
            return false;
        }

        public bool Rename(string existingFileName, string fileName)
        {
            return FileService.Rename(existingFileName, fileName);
        }

        /// <summary>
        /// Returns the service's task as is; unlike PutFile and GetFile, no Start call is made
        /// here.
        /// </summary>
        public IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState)
        {
            return FileService.MoveFile(srcFileName, destFileName, copy, completed, userState);
        }

        /// <summary>
        /// A missing entry and an empty file both give 0, so the result cannot tell them apart.
        /// </summary>
        public long FileSize(string path)
        {
            var info = GetFileInfo(path);
            if (info != null)
            {
                return info.Length;
            }
            return 0;
        }

        public bool CreateDirectory(string path)
        {
            return FileService.CreateDirectory(path);
        }

        public bool DeleteDirectory(string path)
        {
            return FileService.DeleteDirectory(path, true);
        }

        public bool DeleteDirectory(string path, bool recursive)
        {
            return FileService.DeleteDirectory(path, recursive);
        }

        /// <summary>
        /// Checks for a file first and only then for a directory, so a path of either kind reports
        /// true.
        /// </summary>
        public bool Exists(string path)
        {
            if (FileService.FileExists(path))
            {
                //是一个文件
                return true;
            }
            if (FileService.DirectoryExists(path))
            {
                //是一个目录
                return true;
            }
            return false;
        }

        public string GetFileHash(string path, HashAlgorithmType algorithmType)
        {
            return FileService.GetFileHash(path, algorithmType);
        }

        /// <summary>
        /// Only a Success code produces an entry; every other AFC error code yields null, which the
        /// listing methods use to skip entries.
        /// </summary>
        public IDeviceFileInfo GetFileInfo(string path)
        {
            NSDictionary infoOut;
            if (FileService.GetFileInfoInternal(path, out infoOut) == Interop.AppleMobileDevice.AFCErrorCode.Success)
            {
                return new DevFileInfo(path, infoOut);
            }
            return null;
        }

        /// <summary>
        /// Keeps only regular files; directories, links and entries whose attributes can't be read
        /// are left out.
        /// </summary>
        public IDeviceFileInfo[] GetFiles(string path)
        {
            var dirs = new List<IDeviceFileInfo>();
            ICollection<string> fileNames;
            if (FileService.ReadContents(path, out fileNames))
            {
                foreach (string name in fileNames)
                {
                    if (!string.IsNullOrEmpty(name) && name != "." && name != "..")
                    {
                        // Path here is this class's IDevicePath property, not System.IO.Path, so
                        // names are joined with '/' regardless of the host system.
                        string fullPath = Path.Combine(path, name);
                        IDeviceFileInfo fileInfo = GetFileInfo(fullPath);
                        if (fileInfo != null && fileInfo.FileType == FileSystemType.File)
                        {
                            dirs.Add(fileInfo);
                        }
                    }
                }
            }

            return dirs.ToArray();
        }


        public IDeviceFileInfo[] GetDirectories(string path)
        {
            List<IDeviceFileInfo> dirs = new List<IDeviceFileInfo>();
            ICollection<string> fileNames;
            if (FileService.ReadContents(path, out fileNames))
            {
                foreach (string name in fileNames)
                {
                    if (!string.IsNullOrEmpty(name) && name != "." && name != "..")
                    {
                        string fullPath = Path.Combine(path, name);
                        IDeviceFileInfo fileInfo = GetFileInfo(fullPath);
                        if (fileInfo != null && fileInfo.FileType == FileSystemType.Directory)
                        {
                            dirs.Add(fileInfo);
                        }
                    }
                }
            }

            return dirs.ToArray();
        }


        /// <summary>
        /// Walks the tree depth first and adds a directory's descendants before the directory
        /// itself. For example, a directory b holding file c under path gives [path/b/c, path/b].
        /// Only entries typed Directory are descended into, so links are listed but not followed.
        /// </summary>
        public IDeviceFileInfo[] GetDirAllFiles(string path)
        {
            List<IDeviceFileInfo> dirs = new List<IDeviceFileInfo>();
            ICollection<string> fileNames;
            if (FileService.ReadContents(path, out fileNames))
            {
                foreach (string name in fileNames)
                {
                    if (!string.IsNullOrEmpty(name) && name != "." && name != "..")
                    {
                        string fullPath = Path.Combine(path, name);
                        IDeviceFileInfo fileInfo = GetFileInfo(fullPath);
                        if (fileInfo != null)
                        {
                            if (fileInfo.FileType == FileSystemType.Directory)
                            {
                                dirs.AddRange(GetDirAllFiles(fullPath));
                            }
                            dirs.Add(fileInfo);
                        }
                    }
                }
            }

            return dirs.ToArray();
        }

        /// <summary>
        /// Lists every readable child entry of any type, one level deep.
        /// </summary>
        public IDeviceFileInfo[] GetFileAndDirectories(string path)
        {
            List<IDeviceFileInfo> fad = new List<IDeviceFileInfo>();
            ICollection<string> fileNames;
            if (FileService.ReadContents(path, out fileNames))
            {
                foreach (string name in fileNames)
                {
                    if (!string.IsNullOrEmpty(name) && name != "." && name != "..")
                    {
                        string fullPath = Path.Combine(path, name);
                        IDeviceFileInfo fileInfo = GetFileInfo(fullPath);
                        if (fileInfo != null)
                        {
                            fad.Add(fileInfo);
                        }
                    }
                }
            }

            return fad.ToArray();
        }

        /// <summary>
        /// Asks the service for the AFC type directly instead of building a full entry.
        /// </summary>
        public bool IsDirectory(string path)
        {
            return FileService.GetFileType(path) == AFCFileType.Directory;
        }

        public IAsyncTask GetThumbnail(IFileConsumer stream, string path, Size resolution,
            SyncCompletedHandler completed,
            object userState)
        {
            return null;
        }

        /// <summary>
        /// The search task receives this manager and is started before it is returned.
        /// </summary>
        public IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState)
        {
            FileSearchTask st = new FileSearchTask(this, path, key, pageCompleted, callback, userState);
            st.Start();
            return st;
        }

        public IOSDevice Device
        {
            get { return device; }
        }

        /// <summary>
        /// Fetched from the device on every access rather than cached, and virtual so a subclass
        /// can supply a different service.
        /// </summary>
        public virtual AFCFileService FileService
        {
            get
            {
                return device.BaseDevice.FileService;
            }
        }

        /// <summary>
        /// One stateless instance shared by all managers.
        /// </summary>
        static DevicePath devicePath = new DevicePath();

        public IDevicePath Path
        {
            get
            {
                return devicePath;
            }
        }

        class DevicePath : IDevicePath
        {


            #region IDevicePath 成员

            /// <summary>
            /// Delegates to UnixPath, matching the '/' separator below.
            /// </summary>
            public string Combine(string path1, string path2)
            {
                return UnixPath.Combine(path1, path2);
            }

            public char DirectorySeparatorChar
            {
                get { return '/'; }
            }

            #endregion
        }
    }
}

using System;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A file on the local disk, for example a file of a backup being built. Every attribute is
    /// read from the disk when it is asked for, so it always shows the file as it is now.
    /// </summary>
    public class MutableFileInfo : IMutableFileInfo, IFileStreamSource
    {
        private readonly FileInfo info;

        public MutableFileInfo(string fileName)
        {
            this.info = new FileInfo(fileName);
        }

        private FileInfo Current
        {
            get
            {
                info.Refresh();
                return info;
            }
        }

        public string FullName
        {
            get { return info.FullName; }
        }

        public FileSystemType FileType
        {
            get { return FileSystemType.File; }
        }

        public bool Exists
        {
            get { return Current.Exists; }
        }

        public long Length
        {
            get { return Current.Length; }
        }

        public bool IsReadOnly
        {
            get { return Current.IsReadOnly; }
        }

        public string MimeType
        {
            get { return ZALRELIN.Common.MimeTypes.MimeTypeByFileName(info.Name); }
        }

        public DateTime CreationTime
        {
            get { return Current.CreationTime; }
            set { File.SetCreationTime(FullName, value); }
        }

        public DateTime LastWriteTime
        {
            get { return Current.LastWriteTime; }
            set { File.SetLastWriteTime(FullName, value); }
        }

        public DateTime LastAccessTime
        {
            get { return Current.LastAccessTime; }
            set { File.SetLastAccessTime(FullName, value); }
        }

        /// <summary>
        /// The directory of the file; it need not exist yet.
        /// </summary>
        public MutableDirectoryInfo Parent
        {
            get { return new MutableDirectoryInfo(info.DirectoryName); }
        }

        IDirectoryInfo IFileSystemInfo.Parent
        {
            get { return Parent; }
        }

        IMutableDirectoryInfo IMutableFileSystemInfo.Parent
        {
            get { return Parent; }
        }

        IDirectoryInfo IFileInfo.Directory
        {
            get { return Parent; }
        }

        public IFileSystemPathUtils PathUtils
        {
            get { return UnixPathUtilsBase.Instance; }
        }

        /// <summary>
        /// The file itself is the source its content is hashed from.
        /// </summary>
        public IFileStreamSource Source
        {
            get { return this; }
        }

        public void Refresh()
        {
            info.Refresh();
        }

        public string GetFileName()
        {
            return info.Name;
        }

        public Stream OpenRead(FileOptions options)
        {
            return new FileStream(FullName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, options);
        }

        /// <summary>
        /// Creates the file, and its directory when that is missing, replacing any file already
        /// there.
        /// </summary>
        public Stream Create(FileOptions options)
        {
            Directory.CreateDirectory(info.DirectoryName);
            Stream stream = new FileStream(FullName, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, options);
            info.Refresh();
            return stream;
        }

        /// <summary>
        /// Deletes the file; a missing file is not an error.
        /// </summary>
        public void Delete()
        {
            File.Delete(FullName);
            info.Refresh();
        }
    }
}

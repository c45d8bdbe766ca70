using System;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A directory on the local disk that files are written into, for example the folder a
    /// backup is built in. Paths of its files are relative to it and may name subdirectories.
    /// </summary>
    public class MutableDirectoryInfo : IMutableDirectoryInfo
    {
        private readonly DirectoryInfo info;

        public MutableDirectoryInfo(string path)
        {
            this.info = new DirectoryInfo(path);
        }

        private DirectoryInfo Current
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
            get { return FileSystemType.Directory; }
        }

        public bool Exists
        {
            get { return Current.Exists; }
        }

        public DateTime CreationTime
        {
            get { return Current.CreationTime; }
            set { Directory.SetCreationTime(FullName, value); }
        }

        public DateTime LastWriteTime
        {
            get { return Current.LastWriteTime; }
            set { Directory.SetLastWriteTime(FullName, value); }
        }

        public DateTime LastAccessTime
        {
            get { return Current.LastAccessTime; }
            set { Directory.SetLastAccessTime(FullName, value); }
        }

        /// <summary>
        /// The directory above this one; null at the root.
        /// </summary>
        public MutableDirectoryInfo Parent
        {
            get { return info.Parent == null ? null : new MutableDirectoryInfo(info.Parent.FullName); }
        }

        IDirectoryInfo IFileSystemInfo.Parent
        {
            get { return Parent; }
        }

        IMutableDirectoryInfo IMutableFileSystemInfo.Parent
        {
            get { return Parent; }
        }

        public IFileSystemPathUtils PathUtils
        {
            get { return UnixPathUtilsBase.Instance; }
        }

        public void Refresh()
        {
            info.Refresh();
        }

        public void Create()
        {
            info.Create();
            info.Refresh();
        }

        public void Delete(bool recursive)
        {
            info.Delete(recursive);
            info.Refresh();
        }

        public MutableFileInfo GetFile(string fileName)
        {
            return new MutableFileInfo(Path.Combine(FullName, fileName));
        }

        IMutableFileInfo IMutableDirectoryInfo.GetFile(string fileName)
        {
            return GetFile(fileName);
        }
    }
}

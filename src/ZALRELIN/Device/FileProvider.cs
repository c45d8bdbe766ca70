using System;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A local file as the source of a file's content; its details are read from the file each
    /// time they are asked for.
    /// </summary>
    public class FileProvider : IFileProvider, IFileSystemInfoTime
    {
        private readonly string path;

        public FileProvider(string path)
        {
            this.path = path;
        }

        public bool Exists
        {
            get { return File.Exists(path); }
        }

        /// <summary>
        /// The size in bytes; 0 for a missing file.
        /// </summary>
        public long Length
        {
            get
            {
                FileInfo info = new FileInfo(path);
                return info.Exists ? info.Length : 0L;
            }
        }

        public string GetFileName()
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// Opens the file for reading; others may still read and write it.
        /// </summary>
        public Stream OpenRead(FileOptions options)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, options);
        }

        public DateTime CreationTime
        {
            get { return File.GetCreationTime(path); }
            set { File.SetCreationTime(path, value); }
        }

        public DateTime LastWriteTime
        {
            get { return File.GetLastWriteTime(path); }
            set { File.SetLastWriteTime(path, value); }
        }

        public DateTime LastAccessTime
        {
            get { return File.GetLastAccessTime(path); }
            set { File.SetLastAccessTime(path, value); }
        }
    }
}

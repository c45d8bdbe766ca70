using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A file of the device's AFC file system: its details, and streams to read it or to
    /// (re)create it.
    /// </summary>
    public class AFCFileInfo : AFCFileSystemInfo, IFileInfo, IFileConsumer, IFileStreamSource
    {
        internal AFCFileInfo(AFCFileService service, string path, NSDictionary info)
            : base(service, path, info)
        {
        }

        /// <summary>
        /// The size in bytes when the details were read (0 for a missing file).
        /// </summary>
        public long Length
        {
            get { return length; }
        }

        public IDirectoryInfo Directory
        {
            get { return Parent; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public string MimeType
        {
            get { return MimeTypes.MimeTypeByFileName(Name); }
        }

        /// <summary>
        /// The file itself is the source its content is read from.
        /// </summary>
        public IFileStreamSource Source
        {
            get { return this; }
        }

        public string GetFileName()
        {
            return Name;
        }

        /// <summary>
        /// Opens the device file for reading (the options are not used by AFC).
        /// </summary>
        public Stream OpenRead(FileOptions options)
        {
            return Service.OpenRead(FullName);
        }

        /// <summary>
        /// Creates (or empties) the device file and its folder, and gives a stream to write it.
        /// </summary>
        public Stream Create(FileOptions options)
        {
            return Service.Create(FullName);
        }
    }
}

/*
 * Wraps one file inside an app document domain, keeping its metadata in the backing Record and
 * finding where the file sits in a local backup copy. The constructor derives title, name,
 * extension, media type and MIME type from the device path. LocalPath is worked out on first use
 * from the owner domain's name and local folder, and it also sets FileType. Open, Get, Put and
 * GetThumbnail all go through LocalPath and hand the work to FileMediaHelper; Open, Get and
 * GetThumbnail return null when no local file exists.
 */
using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Medias;
using static ZALRELIN.Device.IOS.PlayableMedia;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;
using ZALRELIN.Device.Base;
using plist = ZALRELIN.Serialization.Property;

namespace ZALRELIN.Device.IOS
{
    internal class AppDocumentDomainFile : DataItem<BaseAppDocumentFileRecord>,
        IAppDocumentFile
    {

        #region Implements of IFileMedia

        /// <summary>
        /// The domain this file belongs to; its DomainName and LocalPath drive the local path
        /// resolution.
        /// </summary>
        WeChatAppDocDomain owner;
        /// <summary>
        /// Cached local path; empty means it has not been resolved yet.
        /// </summary>
        string localPath;

        /// <summary>
        /// Set as a side effect of reading LocalPath when it has to be resolved. It keeps its
        /// default until then, and stays at the default if a local path was passed to the
        /// constructor.
        /// </summary>
        MbdbFileType fileType;

        public MbdbFileType FileType
        {
            get
            {
                return fileType;
            }
            set
            {
                fileType = value;
            }
        }

        /// <summary>
        /// Example: a path "X/D/dir/a.txt" gives Title "a", FileName "a.txt" and Extension "txt";
        /// the extension then picks the media type and MIME type.
        /// </summary>
        public AppDocumentDomainFile(WeChatAppDocDomain owner, string path, string localPath = "")
        {
            this.owner = owner;
            this.localPath = localPath;
            this.Path = path;
            this.Title = UnixPath.GetFileNameWithoutExtension(path);
            this.FileName = UnixPath.GetFileName(path);
            var extension = this.Extension = UnixPath.GetExtensionWithoutDot(path);
            this.MediaType = MediaTypeHelper.MediaTypeByExtension(extension);
            MimeType = MimeTypes.MimeTypeByExtension(extension);
        }

        public string LocalPath
        {
            get
            {
                // Resolution only runs while the cache is empty, so a non-empty path passed to the
                // constructor is returned unchanged.
                if (String.IsNullOrEmpty(localPath))
                {
                    string fileid = this.Path;

                    string longpath = this.Path;
                    // IndexOf runs before the Contains check, so index may be -1 here, but the
                    // Contains test guards its use.
                    int index = longpath.IndexOf(owner.DomainName);
                    // The length test needs at least one character after the domain name and the
                    // separator that follows it. For "X/D/a" with domain "D": index 2 plus length
                    // 1 plus 1 is 4, length 5 passes, and the remainder is "a".
                    if (longpath.Contains(owner.DomainName) &&
                        longpath.Length > index + owner.DomainName.Length + 1)
                    {
                        string remotepath = longpath.Substring(index + owner.DomainName.Length + 1);
                        // The remaining relative path and the domain name together give a backup
                        // file id, and the local file is that id under the domain's local folder.
                        fileid = BackupService.GetBackupFileId(owner.DomainName, remotepath);
                        // The alternate directory separator is swapped for the primary one so the
                        // result is a native file path.
                        localPath = PathUtils.Combine(
                            owner.LocalPath, fileid).Replace(System.IO.Path.AltDirectorySeparatorChar,
                                                        System.IO.Path.DirectorySeparatorChar);
                        FileType = MbdbFileType.File;
                    }
                    else
                    {
                        // With no usable relative path the file is marked as a symlink and the
                        // cache stays empty, so the next read tries again.
                        FileType = MbdbFileType.Symlink;
                    }
                }
                return localPath;
            }
        }

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            // LocalPath is read twice; the first read may resolve and cache it.
            if (File.Exists(LocalPath))
            {
                FileMediaHelper helper = new FileMediaHelper(LocalPath);
                return helper.Open(mode, options);
            }
            return null;
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            if (File.Exists(LocalPath))
            {
                FileMediaHelper helper = new FileMediaHelper(LocalPath);
                return helper.Get(storage, completed, userState);
            }
            return null;
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            // Put checks only the source, not the local file, so it can write to a resolved path
            // that does not exist yet.
            if (source.Exists && source.Length > 0)
            {
                FileMediaHelper helper = new FileMediaHelper(LocalPath);
                return helper.Put(source, completed, userState);
            }
            return null;
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed,
                                       object userState)
        {
            if (File.Exists(LocalPath))
            {
                FileMediaHelper helper = new FileMediaHelper(LocalPath);
                return helper.GetThumbnail(storage, resolution, completed, userState);
            }
            return null;
        }

        /// <summary>
        /// Thumbnails cannot be written and the file cannot be saved on its own; both methods
        /// throw.
        /// </summary>
        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Implements of IAppDataFile

        /// <summary>
        /// Explicit interface implementation exposing the same owner through the interface type.
        /// </summary>
        IAppDocumentItem IAppDocumentFile.Owner
        {
            get
            {
                return owner;
            }
        }

        public WeChatAppDocDomain Owner
        {
            get { return owner; }
        }

        /// <summary>
        /// Always None for these files.
        /// </summary>
        public MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        /// <summary>
        /// Stored in the Record; the domain save task sends a file whose size is -3 as a symlink
        /// instead of uploading it.
        /// </summary>
        public long Size
        {
            get { return Record.FileSize; }
            set { Record.FileSize = value; }
        }

        public string FileName
        {
            get
            {
                return Record.FileName;
            }
            set
            {
                Record.FileName = value;
            }
        }

        public string Path
        {
            get
            {
                return Record.Path;
            }
            set
            {
                Record.Path = value;
            }
        }

        public string Extension
        {
            get
            {
                return Record.Extension;
            }
            set
            {
                Record.Extension = value;
            }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.StoreMedium; }
        }

        public string MimeType
        {
            get
            {
                return Record.MimeType;
            }
            set
            {
                Record.MimeType = value;
            }
        }

        public MediaType MediaType
        {
            get
            {
                return Record.MediaType;
            }
            set
            {
                Record.MediaType = value;
            }
        }

        public String Title
        {
            get
            {
                return Record.Title;
            }
            set
            {
                Record.Title = value;
            }
        }

        public DateTime AddedTime
        {
            get
            {
                return Record.AddedTime;
            }
            set
            {
                Record.AddedTime = value;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return Record.ModifiedTime;
            }
            set
            {
                Record.ModifiedTime = value;
            }
        }

        /// <summary>
        /// Same value as Path; no separate remote path is kept.
        /// </summary>
        public string RemotePath
        {
            get
            {
                return Record.Path;
            }
        }
        #endregion
    }
}

/*
 * Represents one file in an app's document sandbox, with all of its metadata stored in the
 * underlying record. The constructor derives file name, title, extension, media type and MIME type
 * from the device path. Open, Get, Put and GetThumbnail are passed to a FileMediaHelper that is
 * created on first use over LocalPath. LocalPath defaults to the owning app's local folder
 * combined with the file's device path. Setting a thumbnail and saving throw
 * NotSupportedException.
 */
using System;
using ZALRELIN.Device.Base;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    internal class AppDocumentFile: DataItem<BaseAppDocumentFileRecord>, IAppDocumentFile
    {
        private AppDocumentItem owner;
        private string localPath;
        private FileMediaHelper localMedia;

        /// <summary>
        /// An empty localPath means LocalPath works the path out from the owner the first time it
        /// is read.
        /// </summary>
        public AppDocumentFile(AppDocumentItem owner, string path, string localPath = "")
        {
            this.owner = owner;
            this.localPath = localPath;

			this.Path = path;
			// Title starts out equal to the file name. For the path /Documents/a.pdf both are
			// a.pdf, the extension is pdf, and the media and MIME types come from pdf.
			this.Title = this.FileName = System.IO.UnixPath.GetFileName(path);
			string ext = this.Extension = System.IO.UnixPath.GetExtensionWithoutDot(path);
			this.MediaType = MediaTypeHelper.MediaTypeByExtension(ext);
			this.MimeType = MimeTypes.MimeTypeByExtension(ext);
			this.StoreMedium = StoreMedium.App;
        }

        /// <summary>
        /// Open, Get and Put all act through LocalMedia, which is built over LocalPath.
        /// </summary>
        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            return LocalMedia.Open(mode, options);
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return LocalMedia.Get(storage, completed, userState);
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return LocalMedia.Put(source, completed, userState);
        }

		public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState) {
			return LocalMedia.GetThumbnail(storage, resolution, completed, userState);
		}

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #region IAppDocumentFile Members

		IAppDocumentItem IAppDocumentFile.Owner {
			get {
				return owner;
			}
		}

        public AppDocumentItem Owner
        {
            get { return owner; }
        }

        public string LocalPath
        {
            get
            {
                // Worked out once and cached; an empty string passed to the constructor counts as
                // unset. Alternate separators from the device path are replaced with the
                // platform's primary separator, so the result uses one separator style.
                if (string.IsNullOrEmpty(localPath))
                {
                    localPath = System.IO.PathUtils.Combine(owner.LocalPath, this.Path)
                        .Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
                }
                return localPath;
            }
        }

        public FileMediaHelper LocalMedia
        {
            get
            {
                // Built once from the file name, local path and MIME type as they are at that
                // moment; the cached helper does not see later changes to them.
                if (localMedia == null)
                {
                    localMedia = new FileMediaHelper(this.FileName, this.LocalPath, MimeType);
                }
                return localMedia;

            }
        }
        #endregion

        public MediaAttributes Attributes
        {
            // No attribute flags are reported.
            get { return 0; }
        }

        public long Size
        {
            // This property and the ones below read and write the record directly, so the record
            // is the only store of the file's metadata.
            get { return Record.FileSize; }
            set { Record.FileSize = value; }
        }

        public string FileName
        {
            get { return Record.FileName; }
            set { Record.FileName = value; }
        }

        public string Path
        {
            get { return Record.Path; }
            set { Record.Path = value; }
        }

        public string Extension
        {
            get { return Record.Extension; }
            set { Record.Extension = value; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.StoreMedium; }
            set { Record.StoreMedium = value; }
        }

        public string MimeType
        {
            get { return Record.MimeType; }
            set { Record.MimeType = value; }
        }

        public MediaType MediaType
        {
            get { return Record.MediaType; }
            set { Record.MediaType = value; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
            set { Record.AddedTime = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime; }
            set { Record.ModifiedTime = value; }
        }
    }
}

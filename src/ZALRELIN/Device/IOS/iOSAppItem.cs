/*
 * Represents one installed iOS app. Its data lives in an AppRecord, and its transient state lives
 * in the MediaAttributes flags NewAdded and Uploading. Installing goes through Put
 * (InstallAppTask), uninstalling goes through Save on a Deleted item (UnInstallAppTask), and Get
 * and Open back the app up. The item also reads its icon into iconData, and lazily opens the app's
 * document file system through a BrowseAppDocTask. The completion callbacks OnUpload and OnDeleted
 * accept changes only when their task succeeds. GetStream and DocumentSystem share one cached
 * browse task and file system.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Apps;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
	internal class iOSAppItem : DataItem<iOSAppItem.AppRecord>, IDeviceAppItem 
	{
		private AppManager owner;
		public iOSAppItem(AppManager owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Transient item flags, separate from Record.attrs, which holds the app's own
		/// AppAttributes.
		/// </summary>
		private MediaAttributes attrs;

		/// <summary>
		/// Fills the record from an ipa file name; an empty name leaves the record defaults in
		/// place.
		/// </summary>
		public iOSAppItem(AppManager owner, string fileName)
		{
			this.owner = owner;
			Record.Init(fileName);
		}

        /// <summary>
        /// Used for an entry known by title, bundle id, icon URL and track id, with no install file
        /// behind it.
        /// </summary>
        public iOSAppItem(AppManager owner, string appname, string appid, string iconurl, Int64 trackid)
        {
            this.owner = owner;
            Record.name = appname;
            Record.packagename = appid;
            Record.trackid = trackid;
            Record.iconurl = iconurl;
        }

        internal void ResetNewAdded()
        {
            this.attrs &= ~MediaAttributes.NewAdded;
        }

		protected void OnWiFiInstallCompleted(EventArgs e)
		{
			if (WiFiInstallCompleted != null)
			{
				WiFiInstallCompleted(this, e);
			}
		}

		protected void OnWiFiUnInstallCompleted(EventArgs e)
		{
			if (WiFiUnInstallCompleted != null)
			{
				WiFiUnInstallCompleted(this, e);
			}
		}

		#region IDataItem Members

		public event EventHandler WiFiInstallCompleted;

		public event EventHandler WiFiUnInstallCompleted;

		/// <summary>
		/// Only a Deleted item produces work. If it was still flagged NewAdded, its changes are
		/// simply accepted and no task is created; otherwise an uninstall task is built with
		/// OnDeleted as its callback. Every other state returns null. Because the method is
		/// declared with new, a call made through the base type reaches the base version instead.
		/// </summary>
		public new AsyncTask GetSaveTask(SyncItemCompletedHandler itemCompleted, object userState)
		{
			AsyncTask task = null;

            switch (this.ItemState)
            {
                case DataItemState.Deleted:
					if ((this.attrs & MediaAttributes.NewAdded) == MediaAttributes.NewAdded)
					{
						this.AcceptChanges();
					}
					else
					{
                        task = new UnInstallAppTask(this, itemCompleted, OnDeleted, userState);
					}
					break;
            }
            return task;
        }

        /// <summary>
        /// On failure the item keeps its Deleted state, so a later Save tries the uninstall again.
        /// </summary>
        private void OnDeleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                this.AcceptChanges();
            }
        }

        /// <summary>
        /// Uploading is cleared whether or not the install worked; NewAdded is reset and changes
        /// are accepted only on success.
        /// </summary>
        private void OnUpload(object sender, SyncCompletedEventArgs e)
        {
            attrs &= ~MediaAttributes.Uploading;
            if (e.IsSuccessCompleted)
            {
                this.ResetNewAdded();
                this.AcceptChanges();
            }
        }
        #endregion

        #region IMobileItemSync Members

        /// <summary>
        /// Starts the task from GetSaveTask if there is one and returns it; null means there was
        /// nothing to do.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            AsyncTask task = GetSaveTask(callback, userState);
            if (task != null)
            {
                task.Start();
            }
            return task;
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
			return this.Put(source, AppInstallMedia.Unknown, AppInstallOptions.None, completed, userState);
        }

        public IAsyncTask Put(IFileProvider source, AppInstallMedia installMedia, AppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            this.attrs |= MediaAttributes.Uploading;
            // Combining the delegates makes OnUpload run before the caller's completed handler.
            InstallAppTask task = new InstallAppTask(this, source, (SyncCompletedHandler)OnUpload + completed, userState);
            task.Start();
            return task;
        }


        #endregion

        #region IFileMedia Members

        /// <summary>
        /// Reuses the cached file system when both the task and the file system exist. If Start
        /// fails, the file system stays null and the next call creates a new browse task. This call
        /// reads FileSystem right after Start, without WaitDone.
        /// </summary>
        public IFileService GetStream()
        {
			if (this.browseApp == null || this.fileSystem == null)
			{
                browseApp = new BrowseAppDocTask(owner.Device.BaseDevice, this.PackageName, null, null);
				if (browseApp.Start())
				{
					fileSystem = browseApp.FileSystem;
				}
			}

            return this.fileSystem;
        }

        #endregion

        #region IFileMedia Members

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            // For package "com.example.app" the path is
            // "/ApplicationArchives/com.example.app.zip". An existing archive is opened directly;
            // otherwise a BackupAppTask is run and waited on first, and if that task fails,
            // MobileFileNotFoundException is thrown.
            string archivePath = "/ApplicationArchives/" + PackageName + ".zip";
            AMDevice dev = this.Owner.Device.BaseDevice;
            if (dev.FileService.FileExists(archivePath))
            {
                return dev.FileService.Open(archivePath, mode, options);
            }
            BackupAppTask task = new BackupAppTask(dev, this.PackageName, null, null);
            task.Start();
            if (task.WaitDone())
            {
                return dev.FileService.Open(archivePath, mode, options);
            }
            throw new MobileFileNotFoundException(archivePath);
        }

        #endregion

        #region IBaseMedia Members

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
			BackupApplicationTask task = new BackupApplicationTask(this, storage, completed, userState);
			task.Start();
			return task;
		}

		#endregion

		#region IThumbnailMedia Members

		public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution,
			SyncCompletedHandler completed, object userState)
		{
			AsyncTask task = AsyncTask.NewTask<IFileConsumer, Size>(string.Empty, DoGetThumbnail,
				storage, resolution, completed, userState);
			task.Start();
			return task;
		}

		/// <summary>
		/// The icon is loaded only if none is cached. Success then depends on writing the whole
		/// buffer, so a short write, or an icon that is still null, returns false.
		/// </summary>
		private bool DoGetThumbnail(AsyncTask task, IFileConsumer storage, Size resolution)
		{
			bool bOk = false;
			if (this.iconData == null)
			{
				bOk = task.ExecuteTask(new LoadAppThumbnailTask(this, null, null));
			}

			if (this.iconData != null)
			{
				using (System.IO.Stream stream = storage.Create(FileOptions.SequentialScan))
				{
					bOk = StreamHelper.FixSizeWrite(stream, this.iconData, 0, this.iconData.Length) == this.iconData.Length;
				}
			}

			return bOk;
		}

		public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		#endregion

		/// <summary>
		/// Cached icon bytes; null means no icon has been loaded yet.
		/// </summary>
		internal byte[] iconData = null;

		#region IAppItem Members

		public AppManager Owner
		{
			get { return this.owner; }
		}

		public string Title
		{
			get { return this.Record.name; }
			set { this.Record.name = value; }
		}

		public string MimeType
		{
			get { return this.Record.mimetype; }
		}

		public StoreMedium StoreMedium
		{
			get { return StoreMedium.Mobile; }
		}

		public DateTime AddedTime
		{
			get { return this.Record.installdate; }
		}

		public DateTime ModifiedTime
		{
			get { return this.Record.IconModDate; }
		}

		public string PackageName
		{
			get { return this.Record.packagename; }
		}

		public string DisplayName
		{
			get { return this.Record.name; }
		}

		public string FileName
		{
			get { return this.Record.filename; }
		}

		public string Extension
		{
            get { return Record.extension; }
		}

        public Int64 TrackId
        {
            get { return this.Record.trackid; }
        }

        public string IconUrl
		{
			get { return this.Record.iconurl; }
		}

		public string Path
		{
			get { return this.Record.path; }
		}

        private static readonly string SandBoxDataRoot = "/private/var/mobile/Containers/Data/Application/";
        /// <summary>
        /// Returns an empty string when the container is missing or lies outside this root;
        /// otherwise the 36 characters after the root are taken as the sandbox folder name.
        /// </summary>
        public string SandboxName
        {
            get
            {
                string path = this.Record.container;
            
                if (!string.IsNullOrEmpty(path) && path.StartsWith(SandBoxDataRoot))
                {
                    // path:/private/var/mobile/Containers/Data/Application/111111111111/Library/xxx.zip
                    string sandbox = path.Substring(SandBoxDataRoot.Length,36);
            
                    // Sandbox GUID
                    return sandbox;
                }
            
                return string.Empty;
            }
        }

		public string DataPath
		{
			get { return this.Record.dataPath; }
		}

		public string Version
		{
			get { return this.Record.versionname; }
		}

		public int VersionCode
		{
			get { return this.Record.versioncode; }
		}

		public long Size
		{
			get { return this.Record.size; }
		}

		public long CacheSize
		{
			get { return this.Record.cachesize; }
		}

		public long DataSize
		{
			get { return this.Record.datasize; }
		}

		public long Memory
		{
			get { return this.Record.memory; }
		}

		public int Id
		{
			get { return this.Record.uid; }
		}

		public MediaAttributes Attributes
		{
			get { return this.attrs; }
		}

		public AppAttributes AppAttributes
		{
			get { return this.Record.attrs; }
		}

		/// <summary>
		/// Each of these flag properties tests one AppAttributes bit in Record.attrs.
		/// </summary>
		public bool IsSystem
		{
            get { return (this.AppAttributes & AppAttributes.SystemFlag) == AppAttributes.SystemFlag; }
		}

        public bool CanntMove
		{
            get { return (this.AppAttributes & AppAttributes.ExtStorage) == AppAttributes.ExtStorage; }
		}

        public bool IsBoot
        {
            get { return false; }
        }

		public bool IsDaemon
		{
            get { return (this.AppAttributes & AppAttributes.Persistent) == AppAttributes.Persistent; }
		}

		public bool IsRunning
		{
			get { return (this.AppAttributes & AppAttributes.HasCode) == AppAttributes.HasCode; }
		}

		public IDictionary<string, string> Permissions
		{
			get { return this.Record.permissions; }
		}

		#endregion

        #region IMobileMedia Members

        public MediaType MediaType
        {
            get { return MediaType.Apps; }
        }

        #endregion

        /// <summary>
        /// A plain field bag for the item's data. The extension defaults to "ipa" until Init
        /// replaces it, and each record gets its own permissions dictionary.
        /// </summary>
        public class AppRecord : DataRecord
		{
			public int uid;
			public string packagename;
			public string name;
			public string path;
			public string filename;
            public string extension = "ipa";
			public string mimetype;
			public string dataPath;
			public DateTime installdate;
			public string versionname;
			public int versioncode;
			public string container;
			public long cachesize;
			public long datasize;
			public long size;
			public long memory;

			public AppAttributes attrs;
			public bool isextstorage;
			public DateTime IconModDate;
			public string iconurl;
			public Dictionary<string, string> permissions = new Dictionary<string, string>();
            public Int64 trackid;

			public AppRecord()
			{
			}


			/// <summary>
			/// For "/tmp/Foo.ipa" this sets filename to "Foo.ipa", extension to "ipa" and name to
			/// "Foo", and derives the MIME type from "Foo.ipa".
			/// </summary>
			public void Init(string fileName)
			{
				if (!string.IsNullOrEmpty(fileName))
				{
                    this.filename = UnixPath.GetFileName(fileName);
                    this.extension = UnixPath.GetExtensionWithoutDot(fileName);
                    this.name = UnixPath.GetFileNameWithoutExtension(fileName);
					this.mimetype = MimeTypes.MimeTypeByFileName(this.filename);
				}
			}
		}

        #region IFileMedia Members

        /// <summary>
        /// Uses the same cache as GetStream, but waits for the browse task to finish before reading
        /// its file system.
        /// </summary>
        public IFileService DocumentSystem
        {
            get 
			{
				if (this.browseApp == null || this.fileSystem == null)
				{
                    browseApp = new BrowseAppDocTask(owner.Device.BaseDevice, this.PackageName, null, null);
					if (browseApp.Start())
					{
						browseApp.WaitDone();
						fileSystem = browseApp.FileSystem;
					}
				}

				return this.fileSystem;
			}
        }

        #endregion

        /// <summary>
        /// Shared by GetStream and DocumentSystem; each rebuilds the browse task whenever either of
        /// the two fields is null.
        /// </summary>
        BrowseAppDocTask browseApp;
		AFCFileService fileSystem;
    }
}

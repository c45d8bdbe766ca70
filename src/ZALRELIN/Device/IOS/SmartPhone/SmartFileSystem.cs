/*
 * Exposes a device's file system through an AFC service connection that Reload opens, and wraps
 * the native AFC calls for file info, directory listing, deletion, existence checks, directory
 * creation and rename. The file-system operations all go through the shared mConnect handle, so
 * Reload has to obtain a connection before they can work. GetFiles calls GetFileInfo for each
 * directory entry to filter by type, and the recursive delete is built on GetFiles. The nested
 * IOSFileStream opens a file handle over the same connection and can expose a byte range of a file
 * as a stream whose positions count from the start of that range. File info arrives as a native
 * key-value list, which IntPtrToDictionary drains into a dictionary and then closes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using ZALRELIN.Device.IOS.COM;

namespace ZALRELIN.Device.IOS.SmartPhone
{
	public class SmartFileSystem: IFileSystem, IDisposable
	{
		/// <summary>
		/// Replaced by a new Service on each Reload and disposed only on the managed dispose path.
		/// </summary>
		Service mService;
	    /// <summary>
	    /// Stays zero when the device is not available during Reload, and the AFC calls then
	    /// receive a zero connection.
	    /// </summary>
	    IntPtr mConnect = IntPtr.Zero;
		
		public SmartFileSystem (SmartDevice baseDevice)
		{
			// Construction opens the connection at once, so it throws AppleInterfaceException if
			// the service or connection cannot be created.
			Reload(baseDevice);
		}

		#region IDisposable Implementation
		
		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the managed path disposes mService; the finalizer path touches nothing, because
		/// mService is itself a managed object.
		/// </summary>
		protected virtual void Dispose (bool disposing)
		{
			if (disposing) {
				mService.Dispose ();
			}
		}

		~SmartFileSystem ()
		{
			Dispose (false);
		}
		#endregion
		
		public void Reload (SmartDevice baseDevice)
		{
			// Holds the device's SyncRoot so that the AvailableDevice/UnavailableDevice pair and
			// the service setup cannot interleave with other users of the same device.
			lock (baseDevice.SyncRoot) {
				this.mService = new Service(baseDevice.Handle);
                try
                {
                    // When AvailableDevice returns false, no AFC service is started and mConnect
                    // keeps the value it had before.
                    if (baseDevice.AvailableDevice())
                    {
                        if (!this.mService.Create("com.apple.afc"))
                        {
                            throw new AppleInterfaceException("Create com.apple.afc Service Error");
                        }
                        mConnect = this.mService.GetOpenConnection();
                        if (mConnect == IntPtr.Zero)
                        {
                            throw new AppleInterfaceException("Get com.apple.afc Connectio Error");
                        }
                    }
                }
                finally
                {
                    // Runs on success, on a throw, and when the device was unavailable, so every
                    // AvailableDevice call is paired with a release.
                    baseDevice.UnavailableDevice();
                }
			}
		}


        /// <summary>
        /// Returns null for a zero pointer. Otherwise it reads pairs until the read returns
        /// non-zero, the key is empty or the value is null; a duplicate key makes Add throw, which
        /// is traced, so the result holds only the pairs read before it; the native list is closed
        /// in every case.
        /// </summary>
        public Dictionary<string, string> IntPtrToDictionary(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
            {
                return null;
            }
            Dictionary<string, string> dic = new Dictionary<string, string>();
            try 
            {
                string pKey;
                string pVal;
                while (Afc.Api.AfcKeyValueRead(pNativeData, out pKey, out pVal) == 0 && !string.IsNullOrEmpty(pKey) && pVal != null)
                {
                    dic.Add(pKey, pVal);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Marshal Dictionary Error: " + ex.Message);
            }
            finally
            {
                int error = Afc.Api.AfcKeyValueClose(pNativeData);
            }
            return dic;
        }


		/// <summary>
		/// Path and Name are filled in before the native call, so the caller gets them even when
		/// this returns false; unknown or missing type names leave Type at its default.
		/// </summary>
		public bool GetFileInfo(out DevFileInfo info, string path)
		{
			info = new DevFileInfo();
			info.Path = path;
			info.Name = Path.GetFileName(path);
		    IntPtr pfileinfo = IntPtr.Zero;
		    int error = Afc.Api.AfcFileInfoOpen(mConnect, path, out pfileinfo);
            if (error != 0 || pfileinfo == IntPtr.Zero)
            {
                return false;
            }
            Dictionary<string, string> dicInfo = IntPtrToDictionary(pfileinfo);
            if (dicInfo.ContainsKey("st_size"))
            {
                // long.Parse throws on a non-numeric size, and that exception is not caught here.
                info.Size = long.Parse(dicInfo["st_size"]);
            }

            if (dicInfo.ContainsKey("st_ifmt"))
            {
                string temp = dicInfo["st_ifmt"];
                if (temp != null)
                {
                    // Maps the type names to indices 0 to 7, and the switch below turns each index
                    // into a FileType.
                    Dictionary<string, int> enmvalue = new Dictionary<string, int>(8) { { "S_IFDIR", 0 }, { "S_IFREG", 1 }, { "S_IFBLK", 2 }, 
                        { "S_IFCHR", 3 }, { "S_IFIFO", 4 },  { "S_IFLNK", 5 }, { "S_IFMT", 6 },{ "S_IFSOCK", 7 } };

                    int mode;
                    if (enmvalue.TryGetValue(temp, out mode))
                    {
                        switch (mode)
                        {
                            case 0:
                                info.Type = FileType.Folder;
                                
                                break;
                            case 1:
                                info.Type = FileType.File;
                                break;
                            case 2:
                                info.Type = FileType.BlockDevice;
                                break;
                            case 3:
                                info.Type = FileType.CharDevice;
                                break;
                            case 4:
                                info.Type = FileType.FIFO;
                                break;
                            case 5:
                                {
                                    info.Type = FileType.Link;
                                    string linktarget;
                                    if (dicInfo.TryGetValue("LinkTarget", out linktarget))
                                    {
                                        // ShortCutPath is set only for links and only when a
                                        // LinkTarget key is present.
                                        info.ShortCutPath = linktarget;
                                    }
                                }
                                break;
                            case 6:
                                info.Type = FileType.FileMask;
                                break;
                            case 7:
                                info.Type = FileType.Socket;
                                break;
                        }
                    }
                }
            }
            string snanoSec;
            long nanoSec;
            if (dicInfo.TryGetValue("st_birthtime", out snanoSec))
            {
                if (long.TryParse(snanoSec, out nanoSec))
                {
                    // The value is in nanoseconds since 1970; integer division drops the fraction,
                    // e.g. 1500000000123456789 becomes 1500000000 seconds before it is converted
                    // to local time.
                    nanoSec = nanoSec / (1000L * 1000 * 1000);
                    info.createTime = IOSUtils.DateTimeFrom1970(nanoSec).ToLocalTime();
                }
            }

            string strSec;
            if (dicInfo.TryGetValue("st_mtime", out strSec))
            {
                if (long.TryParse(strSec, out nanoSec))
                {
                    nanoSec = nanoSec / (1000L * 1000 * 1000);
                    info.modifyTime = IOSUtils.DateTimeFrom1970(nanoSec).ToLocalTime();
                }
            }
			return true;
		}


		/// <summary>
		/// The stream constructor does not throw when the native open fails; callers should check
		/// CanRead or CanWrite before use.
		/// </summary>
		public Stream Open (string path, OpenMode openMode)
		{
            return new IOSFileStream(this, path, openMode);
		}

        public Stream Open(string path, OpenMode openMode, long offset, long length)
		{
			return new IOSFileStream (this, path, openMode,offset, length);
		}
		
		public Stream Create (string path)
		{			
			return new IOSFileStream (this, path, OpenMode.WriteNew);			
		}

		public bool DeleteFile (string path)
		{
            if (Afc.Api.AfcRemovePath(mConnect, path) == 0)
            {
                return true;
            }
            return false;
		}
		
		public bool FileExists (string path)
		{
            long handle;
            // Opens in read mode (0x01); any path that can be opened for reading counts, and the
            // handle is closed at once.
            bool exist = Afc.Api.AfcFileOpen(mConnect, path, 0x01/*R*/, 0, out handle) == 0;
            if (exist)Afc.Api.AfcFileClose(mConnect, handle);
            return exist && handle != 0;
		}

		public string[] GetDirectories (string directory)
		{
			return GetFiles(directory, FileType.Folder);
        }

        
        public string[] GetFiles(string directory)
		{
			return GetFiles(directory, FileType.File);
		}

		/// <summary>
		/// An empty or null directory means the root. Each entry costs one GetFileInfo call, and
		/// entries whose info cannot be read are left out of the result.
		/// </summary>
		public string[] GetFiles (string directory, FileType fileType)
		{
            if (string.IsNullOrEmpty(directory))
            {
                directory = "/";
            }
            List<String> fileNames = new List<string>();
			IntPtr pDirectory ;
            string lastEntity = null;
            if (Afc.Api.AfcDirectoryOpen(mConnect, directory, out pDirectory) == 0)
            {
                if (pDirectory != IntPtr.Zero)
                {
                    try
                    {
                        string pEntity;

                        while (Afc.Api.AfcDirectoryRead(mConnect, pDirectory, out pEntity) == 0 &&
                                    !string.IsNullOrEmpty(pEntity))
                        {
                            // Stops if the reader returns the same name twice in a row, which
                            // guards against a directory read that never advances.
                            if (lastEntity == pEntity)
                            {
                                break;
                            }

                            if (!string.IsNullOrEmpty(pEntity) && pEntity != "." && pEntity != "..")
                            {
                                DevFileInfo fileinfo;
                                string fullPath = IOSUtils.PathCombile(directory, pEntity);

                                if (GetFileInfo(out fileinfo, fullPath))
                                {
                                    if (((fileinfo.Type & fileType) & FileType.Folder) == FileType.Folder)
                                    {
                                        // For root-like directories, folder paths are rebuilt as
                                        // "/" plus the name, e.g. directory "." and entry "DCIM"
                                        // give "/DCIM"; file paths keep the PathCombile result.
                                        if (directory == "." || (directory == "./" || directory == "/"))
                                        {
                                            fullPath = "/" + pEntity;
                                        }
                                        fileNames.Add(fullPath);
                                    }
                                    if (((fileinfo.Type & fileType) & FileType.File) == FileType.File)
                                    {
                                        fileNames.Add(fullPath);
                                    }
                                }
                            }
                            lastEntity = pEntity;
                        }
                    }
                    finally
                    {
                        Afc.Api.AfcDirectoryClose(mConnect, pDirectory);
                    }
                }
            }

            return fileNames.ToArray();
		}

		public bool DeleteDirectory (string directory)
		{
            // The directory itself is removed only if every nested removal reported success.
            bool isSuc = DeleteDir(directory);
            if(isSuc)
            {
                isSuc = Afc.Api.AfcRemovePath(mConnect, directory) == 0;
            }
            return isSuc;
		}

        /// <summary>
        /// Works depth first and carries on after failures, so it removes as much as it can but
        /// still returns false; a subdirectory is removed only after all of its own contents were
        /// removed.
        /// </summary>
        bool DeleteDir(string dir)
        {
            bool isSuc = true;
            string[] files = GetFiles(dir, FileType.File);
            foreach(var file in files)
            {
                isSuc &= Afc.Api.AfcRemovePath(mConnect, file) == 0;
            }
            string[] dirs = GetFiles(dir, FileType.Folder);
            foreach(var subDir in dirs)
            {
                if(DeleteDir(subDir))
                {
                    isSuc &= Afc.Api.AfcRemovePath(mConnect, subDir) == 0;
                }
                else
                {
                    isSuc = false;
                }
            }
            return isSuc;
        }


		public bool DirectoryExists (string directory)
		{
		    IntPtr pDirectory;
            bool exist = Afc.Api.AfcDirectoryOpen(mConnect, directory, out pDirectory) == 0;
            if (exist)
            {
                int error = Afc.Api.AfcDirectoryClose(mConnect, pDirectory);
            }
            // True only when the open returned zero and also produced a non-zero handle.
            return exist && pDirectory != IntPtr.Zero;
		}

		public bool CreateDirectory (string path)
		{
            if (Afc.Api.AfcDirectoryCreate(mConnect, path) == 0)
            {
                return true;
            }
            return false;
		}

		public bool Rename (string filePath, string name)
		{
            // The second argument is passed to AfcRenamePath as the new path.
            if (Afc.Api.AfcRenamePath(mConnect, filePath, name) == 0)
            {
                return true;
            }
            return false;
		}


		/// <summary>
		/// startOffset is the absolute start of the range, currentPosition is the absolute file
		/// position, fileLength is the whole file's size at open, length is the size the stream
		/// exposes, and a zero handle means not opened.
		/// </summary>
		public class IOSFileStream : Stream
		{
			SmartFileSystem fileSystem;
			OpenMode openMode;
			bool isRange;
			long handle;
            long startOffset;
            long currentPosition;
            long fileLength;
            long length;
			string fullPath;
			/// <summary>
			/// Passing a start and a length of 0 selects the whole file rather than a range.
			/// </summary>
			public IOSFileStream (SmartFileSystem file, string path, OpenMode fileAccess) : this(file, path, fileAccess, 0, 0)
			{
			}

            public IOSFileStream(SmartFileSystem fileSystem, string path, OpenMode openMode, long start, long length)
			{
				this.fileSystem = fileSystem;
				this.fullPath = path;
				this.openMode = openMode;
				string dirPath = Path.GetDirectoryName(path);
				// Path.GetDirectoryName can return backslash separators, and device paths use
				// forward slashes.
				if (dirPath != null) dirPath = dirPath.Replace('\\', '/');
				bool directoryExist = fileSystem.DirectoryExists(dirPath);
				if(!directoryExist)
                {
					// Only the immediate parent is created, and the result of that call is
					// ignored.
					fileSystem.CreateDirectory(dirPath);
				}
				// If the open fails, handle stays 0, so CanRead and CanWrite return false and Seek
				// throws ObjectDisposedException.
				if(Afc.Api.AfcFileOpen(fileSystem.mConnect, path, (int)openMode, 0, out handle) == 0)
				{
                    try
                    {
                        // Seeking to the end and then calling Tell gives the file length;
                        // fileLength stays 0 if the seek fails.
                        if (Afc.Api.AfcFileSeek(fileSystem.mConnect, this.handle, 0, (int)(SeekOrigin.End), 0) == 0)
                        {
                            int err = Afc.Api.AfcFileTell(fileSystem.mConnect, this.handle, out fileLength);
                        }
                        this.isRange  = start > 0 || length > 0;
                        if (this.isRange)
                        {
                            // The start is clamped to the file size, e.g. start 5000 on a
                            // 4096-byte file becomes 4096; the length is not clamped.
                            start = Math.Min(start, fileLength);
                            this.startOffset = start;
                            this.length = length;                           
							// In range mode, Seek(0, Begin) moves the native pointer to
							// startOffset.
							Seek(0, System.IO.SeekOrigin.Begin);
                        }
                        else
                        {
                            this.startOffset = 0;
                            this.currentPosition = 0;                           
                            this.length = fileLength;
                            Seek(0, System.IO.SeekOrigin.Begin);
                        }
                    }
                    catch (AppleInterfaceException)
                    {
                        // A failure during setup closes the handle and zeroes it, leaving the
                        // stream in the not-opened state.
                        int error = Afc.Api.AfcFileClose(fileSystem.mConnect, this.handle);
                        this.handle = 0;
                    }
				}
			}
            bool IsOpened
            {
                get { return handle != 0; }
            }
			#region implemented abstract members of System.IO.Stream
			public override bool CanRead {
				get {
					return IsOpened && (openMode == OpenMode.ReadWrite || openMode == OpenMode.ReadOnly);
				}
			}
			public override bool CanSeek {
				get { return IsOpened; }
			}
			public override bool CanWrite {
				get {
					return IsOpened && ((openMode!= OpenMode.None) && (openMode!= OpenMode.ReadOnly));
				}
			}
			/// <summary>
			/// Fixed at open time; only SetLength on a whole-file stream changes it.
			/// </summary>
			public override long Length {
				get {
                    return this.length;
				}
			}
			public override long Position {
				get {
						// Counts from the start of the range, e.g. absolute 130 with startOffset
						// 100 gives 30.
						return currentPosition - this.startOffset;
				}
				set {
					if(value != Position)
					{
						long temp = Seek(value, System.IO.SeekOrigin.Begin);
					}
				}
			}

            /// <summary>
            /// Flushes and closes the handle once; clearing fileSystem makes later Seek calls throw
            /// ObjectDisposedException.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (this.fileSystem != null)
                {
                    if (this.handle != 0)
                    {
                        this.Flush();
                        Afc.Api.AfcFileClose(fileSystem.mConnect, this.handle);
                        this.handle = 0;

                    }
                }
                this.fileSystem = null;
            }

			public override void Flush ()
			{
				if (this.fileSystem != null && this.handle != 0)
				{
					int error = Afc.Api.AfcFileFlush(fileSystem.mConnect, this.handle);
				}				
            }

            /// <summary>
            /// In range mode with startOffset 100, Seek(10, Begin) goes to absolute 110 and returns
            /// 10.
            /// </summary>
            public override long Seek(long offset, System.IO.SeekOrigin origin)
            {
                if (this.fileSystem == null || IsOpened == false )
                {
                    throw new System.ObjectDisposedException(this.fullPath);
                }

                if (this.isRange)
                {
                    switch (origin)
                    {
                        case System.IO.SeekOrigin.Begin:
                            // Begin offsets are moved by startOffset, so a caller's offset
                            // counts from the start of the range. Current offsets are relative.
                            offset += this.startOffset;
                            break;
                        case System.IO.SeekOrigin.Current:
                            break;
                        case System.IO.SeekOrigin.End:
                            // Seeking from the end.
                            // checks if it is within this chunk.
                            long b = Math.Min(this.length, this.length + offset);
                            b = Math.Max(0, b);
                            this.currentPosition = b + this.startOffset;
                            return b;
                        default:
                            {
                                break;
                            }
                    }
                }
                // A native seek failure is only traced, and Tell then reports where the pointer
                // actually is.
                if (Afc.Api.AfcFileSeek(fileSystem.mConnect, this.handle, (long)offset, (int)origin, 0) != 0)
                {
                    Trace.WriteLine(string.Format("Seek to Origin={0}, offset={1} exception.", origin, offset));
                }
                long currentPosition;
                int e = Afc.Api.AfcFileTell(fileSystem.mConnect, this.handle, out currentPosition);

                this.currentPosition = currentPosition;
                if (this.isRange)
                {
                    // Converts the absolute position back to one relative to the range, matching
                    // what Position returns.
                    currentPosition -= this.startOffset;
                }
                return currentPosition;
            }

			public override void SetLength (long value)
			{
                // Range streams ignore SetLength; a whole-file stream truncates on the device and
                // updates Length.
                if(!this.isRange)
                {
                    int err = Afc.Api.AfcFileTruncate(fileSystem.mConnect, this.handle, value);
                    this.length = value;
                }
            }
			#endregion
		}
	}
}

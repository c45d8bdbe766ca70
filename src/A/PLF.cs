namespace A
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using ZALRELIN.Device;

    internal sealed class PLF
    {
		private const string BackupFolderName = "PhotoDataBackup";

		private const string PhotoDataPath = "/PhotoData";

		private const string PhotosPath = "/Photos";

		/// <summary>
		/// Directory entries skipped by both the copy walk and the device delete walk, matched
		/// case-insensitively by IsExcluded.
		/// </summary>
		private string[] excludedNames = new string[]
		{
			"PhotoDataBackup"
		};

		private CNF device;

		private WEB fileSystem;

		/// <summary>
		/// Set by the constructor's disk check or by AB, and cleared by I; BB will not restore
		/// while it is false.
		/// </summary>
		private bool hasBackup;

		/// <summary>
		/// Stays null when the device or its PC is null, in which case BackupExists and
		/// DeleteLocalDirectory do nothing.
		/// </summary>
		private string backupPath;

		private bool discardRequested;

		public PLF(CNF device)
		{
			this.device = device;
			if (device != null)
			{
				if (device.PC != null)
				{
					this.fileSystem = device.PC.I;
					this.backupPath = Path.Combine(Path.Combine(LRC.Z, "PhotoDataBackup"), device.PC.I.CB);
					this.hasBackup = this.BackupExists();
				}
			}
		}

		/// <summary>
		/// Deletes only when hasBackup is set, and clears the flag even if the delete failed, since
		/// DeleteLocalDirectory swallows errors.
		/// </summary>
		public void I()
		{
			if (this.hasBackup)
			{
				this.DeleteLocalDirectory(this.backupPath);
				this.hasBackup = false;
			}
		}

		/// <summary>
		/// A backup counts only if both the folder and its PhotoData subfolder exist; a folder
		/// holding only Photos returns false.
		/// </summary>
		private bool BackupExists()
		{
			if (!string.IsNullOrEmpty(this.backupPath))
			{
				if (Directory.Exists(this.backupPath))
				{
					string photoDataPath = Path.Combine(this.backupPath, "PhotoData");
					return Directory.Exists(photoDataPath);
				}
			}
			return false;
		}

		/// <summary>
		/// An existing backup on disk is reused and the cached flag is returned without copying
		/// again.
		/// </summary>
		public bool Z()
		{
			if (!this.BackupExists())
			{
				return this.AB();
			}
			return this.EB;
		}

		/// <summary>
		/// The flag is read by BackupDirectory before each file and each subdirectory, and AB's
		/// finally block applies it.
		/// </summary>
		public void acl()
		{
			this.discardRequested = true;
		}

		/// <summary>
		/// fileSystem is refreshed from the device on every call. Copying happens only when the
		/// NC.CR major version is 6 or more; lower versions, exceptions and failed or discarded
		/// copies return false.
		/// </summary>
		public bool AB()
		{
			if (this.device != null && this.device.PC != null)
			{
				this.fileSystem = this.device.PC.I;
			}
			if (this.fileSystem != null)
			{
				Trace.WriteLine("PhotoLibrary_CreatingBackupFile" + this.device.NC.DisplayName);
				try
				{
				    // Cleared first so a discard requested before this call does not cancel the
				    // new copy.
				    this.discardRequested = false;
				    Version productVersion = this.device.NC.CR;
				    if (productVersion.Major >= 6)
				    {
				        // Starts from an empty folder so files already removed from the device do
				        // not remain in the new backup.
				        this.DeleteLocalDirectory(this.backupPath);
				        // BackupDirectory appends the last segment, so "/PhotoData" lands in
				        // backupPath/PhotoData, the layout BackupExists and BB read.
				        bool photoDataCopied = this.BackupDirectory("/PhotoData", this.backupPath);
				        bool photosCopied = this.BackupDirectory("/Photos", this.backupPath);
				        // Set after both copies return, so that a failed or discarded copy is deleted.
				        this.hasBackup = true;
				        // Both copies run even if the first fails; any failure or a discard
				        // removes the whole backup through I.
				        if (!photoDataCopied || !photosCopied || this.discardRequested)
				        {
				            this.I();
				            return false;
				        }
				        Trace.WriteLine("Photo Library Backup Done");
				        return true;
				    }
				}
				catch (Exception ex)
				{
					Trace.WriteLine("PhotoLibrary_CopyingBackup" + ex.Message);
					Trace.Write(ex.StackTrace);
				}
				finally
				{
					// A discard requested during the copy stops it, and is applied here.
					if (this.discardRequested)
					{
						this.discardRequested = false;
						this.I();
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns false without touching the device when there is no file system, hasBackup is
		/// false or the folder is gone. A missing PhotoData backup counts as success and a missing
		/// Photos backup is skipped; exceptions reach the caller after the finally block.
		/// </summary>
		public bool BB()
		{
			if (this.device != null && this.device.PC != null)
			{
				this.fileSystem = this.device.PC.I;
			}
			if (this.fileSystem == null || !this.hasBackup || !Directory.Exists(this.backupPath))
			{
				return false;
			}
			bool result;
			try
			{
				// The returned value depends only on the restore steps below, not on these
				// deletes.
				this.DeleteDeviceDirectory("/Photos");
				bool photoDataDeleted = this.DeleteDeviceDirectory("/PhotoData");
				string photoDataBackup = Path.Combine(this.backupPath, "PhotoData");
				// Example: PhotoData restores fine so result is true, then a failed Photos restore
				// turns it false through the &= below.
				result = !Directory.Exists(photoDataBackup) || this.RestoreFrom(photoDataBackup, "PhotoData");
				string photosBackup = Path.Combine(this.backupPath, "Photos");
				if (Directory.Exists(photosBackup))
				{
					result &= this.RestoreFrom(photosBackup, "Photos");
				}
			}
			finally
			{
				// Runs whether the restore succeeded or threw, so the sync state and the discard
				// flag are always reset.
				this.device.OB.SyncState = RJK.Computing;
				this.discardRequested = false;
			}
			return result;
		}

		private bool IsExcluded(string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				string[] names = this.excludedNames;
				int index = 0;
				while (index < names.Length)
				{
					string excludedName = names[index];
					if (string.Equals(name, excludedName, StringComparison.InvariantCultureIgnoreCase))
					{
						return true;
					}
					index++;
				}
			}
			return false;
		}

		/// <summary>
		/// The first DB overload lists files, each passed to the one-argument DB, then each entry
		/// from DB(path) is walked and, once emptied, passed to EB. Any false result makes the
		/// return false, but the walk goes on over the remaining entries; path itself is not passed
		/// to EB.
		/// </summary>
		private bool DeleteDeviceDirectory(string path)
		{
			bool result = true;
			string[] files = this.fileSystem.DB(path, XEB.Files);
			for (int i = 0; i < files.Length; i++)
			{
				string file = files[i];
				result &= this.fileSystem.DB(file);
			}
			string[] directories = this.fileSystem.DB(path);
			int j = 0;
			while (j < directories.Length)
			{
				string directory = directories[j];
				bool excluded = this.IsExcluded(directory);
				// The && short-circuits, so excluded entries are never walked, count as success,
				// and are never passed to EB.
				bool contentsDeleted = !excluded && this.DeleteDeviceDirectory(directory);
				bool deleted = contentsDeleted || excluded;
				if (deleted && !excluded)
				{
					deleted = this.fileSystem.EB(directory);
				}
				result &= deleted;
				j++;
			}
			return result;
		}

		/// <summary>
		/// Files for which GB returns false are skipped and count as success.
		/// </summary>
		private bool DeleteFiles(string[] files)
		{
			bool result = true;
			string file;
			int i = 0;

			while (i < files.Length)
			{
				file = files[i];
				if (this.fileSystem.GB(file))
				{
					result &= this.fileSystem.DB(file);
				}
				i++;
			}
			return result;
		}

		/// <summary>
		/// Returns true without copying when HB(devicePath) is false. Local files are created or
		/// overwritten with the device file names. A failing file or subdirectory is traced and
		/// makes the result false while the walk continues; a discard returns false at once,
		/// leaving what was already copied.
		/// </summary>
		private bool BackupDirectory(string devicePath, string localPath)
		{
			bool result = true;
			if (this.fileSystem.HB(devicePath))
			{
				// Example: "/PhotoData" with backupPath gives backupPath/PhotoData, and each child
				// directory then adds its own name beneath that.
				localPath = Path.Combine(localPath, Path.GetFileName(devicePath));
				DirectoryInfo directoryInfo = new DirectoryInfo(localPath);
				if (!directoryInfo.Exists)
				{
					directoryInfo.Create();
				}
				string[] files = this.fileSystem.EB(devicePath);
				int i = 0;

				while (i < files.Length)
				{
					if (this.discardRequested)
					{
						return false;
					}
					string file = files[i];
					string localFile = Path.Combine(localPath, Path.GetFileName(file));
					try
					{
						using (Stream source = this.fileSystem.DB(file))
						{
							using (Stream target = new FileStream(localFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
							{
								this.CopyStream(source, target);
							}
						}
					}
					catch (Exception ex)
					{
						Trace.WriteLine(string.Format("PhotoLibrary_BackupFilesFailed", file, localFile) + ex.Message);
						result = false;
					}
					i++;
				}
				string[] directories = this.fileSystem.DB(devicePath);

				for (int j = 0; j < directories.Length; j++)
				{
					if (this.discardRequested)
					{
						return false;
					}
					string directory = directories[j];
					bool excluded = this.IsExcluded(directory);
					if (!excluded)
					{
						// Each recursion receives this level's folder, so the child appends its
						// own last segment.
						string targetPath = localPath;
						try
						{
							result &= this.BackupDirectory(directory, targetPath);
						}
						catch (Exception ex2)
						{
							Trace.WriteLine(string.Format("PhotoLibrary_BackupDirsFailed", directory, targetPath) + ex2.Message);
							result = false;
						}
					}
				}
			}
			return result;
		}

		private bool RestoreFrom(string localPath, string devicePath)
		{
			DirectoryInfo directory = new DirectoryInfo(localPath);
			return this.RestoreDirectory(directory, devicePath);
		}

		/// <summary>
		/// For PhotoData alone, returns false unless HB is true or IB succeeds. Files are written
		/// to YTK.AB(devicePath, name) through EB streams, then subfolders recurse with the
		/// combined path; a failing file is traced and makes the result false while the rest
		/// continue.
		/// </summary>
		private bool RestoreDirectory(DirectoryInfo directory, string devicePath)
		{
			bool isComplete = true;
			bool result = true;
			if (string.Equals(devicePath, "PhotoData", StringComparison.InvariantCultureIgnoreCase) && !this.fileSystem.HB(devicePath) && !this.fileSystem.IB(devicePath))
			{
				return false;
			}
			foreach (FileInfo fileInfo in directory.GetFiles())
			{
				string to = YTK.AB(devicePath, fileInfo.Name);
				try
				{
					using (Stream stream = this.fileSystem.EB(to))
					{
						using (FileStream fileStream = fileInfo.OpenRead())
						{
							this.CopyStream(fileStream, stream);
						}
					}
					result &= isComplete;
				}
				catch (Exception ex)
				{
					result = false;
					Trace.WriteLine("PhotoLibrary_RestoreFilesFailed" + ex.Message);
				}
			}
			DirectoryInfo[] directories = directory.GetDirectories();
			foreach (DirectoryInfo directoryInfo in directories)
			{
				string subPath = YTK.AB(devicePath, directoryInfo.Name);
				result &= this.RestoreDirectory(directoryInfo, subPath);
			}
			return result;
		}

		/// <summary>
		/// Reads in 8196-byte chunks until Read returns 0; disposal is left to the callers' using
		/// blocks.
		/// </summary>
		private void CopyStream(Stream source, Stream target)
		{
			byte[] buffer = new byte[8196];
			int count;
			while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				target.Write(buffer, 0, count);
			}
		}

		/// <summary>
		/// Errors from the recursive delete are swallowed, so callers cannot tell whether the
		/// folder is gone.
		/// </summary>
		private void DeleteLocalDirectory(string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				if (Directory.Exists(path))
				{
					try
					{
						Directory.Delete(path, true);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Returns the cached flag without checking the disk again.
		/// </summary>
		public bool EB
		{
			get
			{
				return this.hasBackup;
			}
		}
	}
}

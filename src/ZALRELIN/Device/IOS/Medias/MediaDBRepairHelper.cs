/*
 * Rebuilds an iOS device's iTunes_Control media library from an archive bundled with the
 * application and chosen by the device's iOS major version. The constructor runs Check, which
 * reads file lengths over the device's AFC file service and sets the damage flags that NeedRepair,
 * CanAutoRepair and NeedRepeariTunesCDB report. AutoRepair first extracts the archive to a local
 * temp folder, then empties iTunes_Control apart from protected paths, deletes the iTunesCDB and
 * media library files, and uploads the extracted files. It then rewrites iTunesPrefs if needed,
 * reruns Check and removes the temp folder. RepairiTunesCDB uploads the extracted files without
 * deleting anything first.
 */
namespace ZALRELIN.Device.IOS.Medias
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using ZALRELIN.Common;
    using ZALRELIN.Configuration;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Serialization;
    using ZALRELIN.Device;

    /// <summary>
    /// iOS 媒体库修复
    ///  1 清空 iTunes_Control 资料夹内非保护的档案
    ///  2 删除 iTunesCDB 及媒体库档案
    ///  3 根据手机 iOS 大版本号解压对应的 iTunes_Control_ios{n}.zip
    ///  4 将解压后的档案上传至 iTunes_Control 资料夹，手机上已存在且大小不为0的档案略过
    /// </summary>
    sealed class MediaDBRepairHelper
    {

        /// <summary>
        /// Folder name CopyVirginFilesToDevice looks for, compared case-insensitively, as the
        /// single top-level folder of the extracted archive.
        /// </summary>
        const string iTunesControl = "iTunes_Control";
        /// <summary>
        /// Device root that ClearDeviceFiles empties and CopyVirginFilesToDevice fills.
        /// </summary>
        const string iTunesControlPath = "/iTunes_Control/";

        /// <summary>
        /// Joined with DB_FILENAME to give the media library path whose length Check tests.
        /// </summary>
        const string DB_DIRECTORY = "/iTunes_Control/iTunes/";
        const string ITUNESCDB_PATH = "/iTunes_Control/iTunes/iTunesCDB";

        const string DB_FILENAME = "MediaLibrary.sqlitedb";
        /// <summary>
        /// Checked by Check and rewritten in place by FixiTunesPrefs.
        /// </summary>
        const string iTunesPrefsPath = "/iTunes_Control/iTunes/iTunesPrefs";
        /// <summary>
        /// Filled with the iOS major version, so a device at major version 9 uses
        /// "iTunes_Control_ios9.zip".
        /// </summary>
        const string VirginiTunesControlLib = "iTunes_Control_ios{0}.zip";
        /// <summary>
        /// Relative to the current user's Music folder; read by ReadiTunesLibraryID.
        /// </summary>
        const string iTunesLibraryXmlPath = "iTunes\\iTunes Music Library.xml";
        /// <summary>
        /// Passed to every extraction of the bundled archive.
        /// </summary>
        const string zippassword = "<zip-password>";
        const int ITUNES_PREFS_LENGTH = 104;

        /// <summary>
        /// Matched by prefix, so "/iTunes_Control/iTunes/iTunesPrefs.plist" also counts as
        /// protected. Only ClearDeviceFiles consults this list; AutoRepair still deletes
        /// iTunesPrefs afterwards through iTunesCDBFiles.
        /// </summary>
        private static string[] protectedFiles = new string[] { 
        "/iTunes_Control/iTunes/Ringtones.plist",
        "/iTunes_Control/iTunes/iTunesPrefs"
        };
        /// <summary>
        /// A trailing '*' makes an entry a prefix: "/iTunes_Control/Music" and
        /// "/iTunes_Control/MusicSync" both match "/iTunes_Control/Music". A matched folder is
        /// kept, and its contents are left alone.
        /// </summary>
        private static string[] protectedFolders = new string[] { 
        "/iTunes_Control/Ringtones*",
        "/iTunes_Control/iTunes*",
        "/iTunes_Control/Music*",
        "/iTunes_Control/Sync*"
        };
        /// <summary>
        /// AutoRepair deletes these explicitly, because they sit inside the protected iTunes folder
        /// that ClearDeviceFiles does not enter.
        /// </summary>
        private static string[] MediaLibraryFiles = new string[] { 
        "/iTunes_Control/iTunes/UbiquitousMetadata.sqlitedb",
        "/iTunes_Control/iTunes/UbiquitousMetadata.sqlitedb-shm",
        "/iTunes_Control/iTunes/UbiquitousMetadata.sqlitedb-wal",
        "/iTunes_Control/iTunes/MediaLibrary.sqlitedb",
        "/iTunes_Control/iTunes/MediaLibrary.sqlitedb-shm",
        "/iTunes_Control/iTunes/MediaLibrary.sqlitedb-wal",
        "/iTunes_Control/iTunes/PlayCounts.plist",
        "/iTunes_Control/iTunes/PlayCounts.plist.cig",
        };

        /// <summary>
        /// Deleted by AutoRepair before the upload, so that the archive's copies replace them.
        /// </summary>
        private static string[] iTunesCDBFiles =new string[] 
        {
        "/iTunes_Control/iTunes/iTunesCDB",
        "/iTunes_Control/iTunes/iTunesControl",
        "/iTunes_Control/iTunes/iTunesPrefs",
        "/iTunes_Control/iTunes/iTunesPrefs.plist",
        };

        /// <summary>
        /// Entry names inside the archive, with no leading slash, that UnZipMediaLibraryDBFiles
        /// extracts: the database and its -shm and -wal files.
        /// </summary>
        private static string[] MediaLibraryDBFiles = new string[] 
        {
        "iTunes_Control/iTunes/MediaLibrary.sqlitedb",
        "iTunes_Control/iTunes/MediaLibrary.sqlitedb-shm",
        "iTunes_Control/iTunes/MediaLibrary.sqlitedb-wal",
        };

        /// <summary>
        /// May be null; fileSystem then stays null, and Check leaves every damage flag false.
        /// </summary>
        AMDevice device;
        /// <summary>
        /// True when Check sees a media library length of zero or less; it gates the full repair in
        /// AutoRepair.
        /// </summary>
        bool mediaDBDamaged;
        bool iTunesCDBDamaged;
        /// <summary>
        /// From iOS 7 on, Check also sets this when the file does not exist.
        /// </summary>
        bool iTunesPrefsDamaged;
        AFCFileService fileSystem;

        /// <summary>
        /// Cleared and refilled with MediaLibraryFiles by each Check on iOS 7 or later.
        /// </summary>
        List<string> otherProtectedFiles = new List<string>();

        /// <summary>
        /// Initializes a new instance of <see cref="MediaDBRepairHelper"/>
        /// </summary>
        /// <param name="device"></param>
        public MediaDBRepairHelper(AMDevice device)
        {
            this.device = device;
            if (null != device)
            {
                this.fileSystem = device.FileService;
            }

            // Running Check here lets the Need* properties describe the device as soon as the
            // object exists.
            Check();
        }

        void Check()
        {
            if (null != this.fileSystem)
            {
                // A length of zero or less counts as damaged, so an empty database triggers a
                // repair just as a broken one would.
                this.mediaDBDamaged = fileSystem.GetFileLength(MediaDBRepairHelper.DB_DIRECTORY + MediaDBRepairHelper.DB_FILENAME) <= 0;
                this.iTunesCDBDamaged = fileSystem.GetFileLength(ITUNESCDB_PATH) <= 0;
                this.iTunesPrefsDamaged = fileSystem.GetFileLength(iTunesPrefsPath) <= 0;
                this.otherProtectedFiles.Clear();
                // This is reached only when fileSystem is set, which requires a non-null device.
                if (device.Info.ProductVersion.Major >= 7)
                {
                    this.otherProtectedFiles.AddRange(MediaLibraryFiles);
                    this.iTunesPrefsDamaged = !fileSystem.FileExists(iTunesPrefsPath) || (fileSystem.GetFileLength(iTunesPrefsPath) <= 0);
                }
            }
        }

        /// <summary>
        /// Returns true only when the full media library repair finishes. The prefs-only branch and
        /// every failure return false.
        /// </summary>
        public bool AutoRepair()
        {
            bool fixitunesPrefs;
            if (this.mediaDBDamaged && null != this.fileSystem)
            {
                // Records the prefs state before anything is deleted. FixiTunesPrefs then runs
                // only when the prefs were already bad, after the archive's copy has been
                // uploaded.
                fixitunesPrefs = this.iTunesPrefsDamaged;
                Trace.WriteLine("Repair iOS Media Library Start: deviceName = " + this.device.Info.DeviceName);
                string tempFolder = string.Empty;
                try
                {
                    // Unzipping comes first, so a missing archive is known before anything on the
                    // device is deleted. An empty folder result stops the repair before the
                    // deletions that follow.
                    tempFolder = this.UnzipVirginFiles();
                    if (string.IsNullOrEmpty(tempFolder))
                    {
                        return false;
                    }
                    // Protected files and folders survive this step, which is why the two explicit
                    // deletions follow for files inside the protected iTunes folder.
                    this.ClearDeviceFiles(MediaDBRepairHelper.iTunesControlPath);
                    this.DeleteDeviceFiles(iTunesCDBFiles);
                    this.DeleteDeviceFiles(MediaLibraryFiles);
                    // Files already on the device with a positive length are skipped, so surviving
                    // protected files keep their content while just-deleted ones come from the
                    // archive.
                    this.CopyVirginFilesToDevice(tempFolder, MediaDBRepairHelper.iTunesControlPath);
                    if (fixitunesPrefs)
                    {
                        this.FixiTunesPrefs();
                    }
                    // Refreshes the flags so NeedRepair reflects the result of the repair.
                    Check();
                    Trace.WriteLine("Repair iOS Media Library Completed.");
                    return true;
                }
                catch (Exception e)
                {
                    // Any exception from the steps above lands here, and the method then returns
                    // false.
                    Trace.WriteLine("Repair iOS Media Library Error: " + e.Message);
                    Trace.Write(e.StackTrace);
                }
                finally
                {
                    // Runs on every exit, including the early return; ClearFolder ignores the
                    // empty string it gets when nothing was extracted.
                    this.ClearFolder(tempFolder);
                }
            }
            else if (this.iTunesPrefsDamaged)
            {
                // When the media database is intact but the prefs are damaged, the archive is
                // uploaded without clearing or deleting, so only missing or empty files are
                // filled.
                string tempFolder = this.UnzipVirginFiles();
                if (!string.IsNullOrEmpty(tempFolder))
                {
                    this.CopyVirginFilesToDevice(tempFolder, MediaDBRepairHelper.iTunesControlPath);
                }
                Check();
            }

            return false;
        }

        /// <summary>
        /// Returns the extraction folder, or an empty string when the archive is missing or
        /// extraction fails.
        /// </summary>
        string UnzipVirginFiles()
        {
            string zipFile;
            string localDBFile = this.GetVirginiTinesLibPath(out zipFile);
            if (!File.Exists(localDBFile))
            {
                return string.Empty;
            }

            // Path.ChangeExtension with null strips ".zip", so "iTunes_Control_ios9.zip" extracts
            // to <app data>/Temp/iTunes_Control_ios9.
            string tempFolder = PathUtils.Combine(BaseConfig.MyAppDataPath, "Temp", Path.ChangeExtension(zipFile, null));
            if (Directory.Exists(tempFolder))
            {
                // Removing an earlier extraction keeps its stale files from being uploaded with
                // the new ones.
                Directory.Delete(tempFolder, true);
            }
            bool result = ZipHelper.UnZipFile(localDBFile, tempFolder, zippassword);
            if (!result)
            {
                this.ClearFolder(tempFolder);
                return string.Empty;
            }
            return tempFolder;
        }

        /// <summary>
        /// Overwrites four 32-bit values at byte offsets 20, 24, 96 and 100 with values from
        /// Random.Next, which are non-negative. They are written in the host's byte order, and the
        /// first 104 bytes go back to the start of the file. A file shorter than 104 bytes is left
        /// unchanged, and any exception is logged instead of thrown.
        /// </summary>
        unsafe void FixiTunesPrefs()
        {
            try
            {
                if (this.fileSystem.FileExists(iTunesPrefsPath))
                {
                    const int ITUNES_PREFS_LENGTH = 104;
                    byte[] data = new byte[ITUNES_PREFS_LENGTH];
                    int readed = 0;
                    using (Stream stream = this.fileSystem.Open(iTunesPrefsPath, AFCFileMode.ReadWrite))
                    {
                        readed = StreamHelper.FixSizeRead(stream, data, 0, data.Length);
                        if (readed >= ITUNES_PREFS_LENGTH)
                        {
                            Random r = new Random();
                            // Pins the buffer so that the int pointers written through stay valid
                            // while the GC could otherwise move it.
                            fixed (byte* buf = data)
                            {
                                *(int*)(buf + 96) = r.Next();
                                *(int*)(buf + 20) = r.Next();
                                *(int*)(buf + 100) = r.Next();
                                *(int*)(buf + 24) = r.Next();
                            }

                            // Rewinds so the modified header replaces the bytes just read; bytes
                            // past offset 104 are not touched.
                            stream.Position = 0;
                            stream.Write(data, 0, readed);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.Write("Fix iTunesPrefs error: ", e);
            }
        }

        /// <summary>
        /// Uses the same extraction steps as UnzipVirginFiles, then uploads without deleting
        /// anything, so only files the device reports as empty or missing, such as an empty
        /// iTunesCDB, are replaced.
        /// </summary>
        public bool RepairiTunesCDB()
        {
            if (null != this.fileSystem)
            {
                Trace.WriteLine("Repair iOS iTunesCDB Start: deviceName = " + this.device.Info.DeviceName);
                string tempFolder = string.Empty;
                try
                {
                    string zipFile;
                    string localDBFile = this.GetVirginiTinesLibPath(out zipFile);
                    if (!File.Exists(localDBFile))
                    {
                        return false;
                    }

                    tempFolder = PathUtils.Combine(BaseConfig.MyAppDataPath, "Temp", Path.ChangeExtension(zipFile, null));
                    if (Directory.Exists(tempFolder))
                    {
                        Directory.Delete(tempFolder, true);
                    }
                    bool crc = ZipHelper.UnZipFile(localDBFile, tempFolder, zippassword);

                    if (!crc)
                    {
                        this.ClearFolder(tempFolder);
                        return false;
                    }

                    this.CopyVirginFilesToDevice(tempFolder, MediaDBRepairHelper.iTunesControlPath);
                    Check();
                    // Overrides the value Check just computed, so NeedRepair afterwards depends
                    // only on the media database.
                    this.iTunesPrefsDamaged = false;
                    Trace.WriteLine("Repair iOS iTunesPrefs Completed.");
                    return true;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Repair iOS iTunesPrefs Error: " + e.Message);
                    Trace.Write(e.StackTrace);
                }
                finally
                {
                    this.ClearFolder(tempFolder);
                }
            }

            return false;
        }

        /// <summary>
        /// For a device at iOS major 8, sets the out name to "iTunes_Control_ios8.zip" and returns
        /// &lt;resources&gt;/Library/iTunes_Control_ios8.zip. It reads device.Info, so it needs a
        /// device.
        /// </summary>
        string GetVirginiTinesLibPath(out string virginiTunesLibFileName)
        {
            Version version = this.device.Info.ProductVersion;
            virginiTunesLibFileName = string.Format(MediaDBRepairHelper.VirginiTunesControlLib, version.Major);
            string localDBFile = PathUtils.Combine(BaseConfig.AppResourcesPath, "Library", virginiTunesLibFileName);
            return localDBFile;
        }

        /// <summary>
        /// Extracts only the three database entries into destPath. The return value reports whether
        /// the archive exists, not whether extraction succeeded.
        /// </summary>
        public bool UnZipMediaLibraryDBFiles(string destPath)
        {
            string zipFile;
            string localDBFile = this.GetVirginiTinesLibPath(out zipFile);
            if (File.Exists(localDBFile))
            {
                ZipHelper.UnZipFiles(localDBFile, MediaLibraryDBFiles, destPath, zippassword);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sizes the buffer by Marshal.SizeOf(T) and pins it so PtrToStructure can read from its
        /// address; T needs a marshalable layout. The handle is freed after the conversion.
        /// </summary>
        public T ReadStruct<T>(Stream stream)
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] data = new byte[size];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            stream.Read(data, 0, size);
            T t = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return t;
        }

        /// <summary>
        /// The reverse of ReadStruct: the structure is marshalled into a pinned buffer of
        /// Marshal.SizeOf(T) bytes, which is then written to the stream.
        /// </summary>
        public void WriteStruct<T>(Stream stream, T structure)
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] data = new byte[size];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            Marshal.StructureToPtr(structure, handle.AddrOfPinnedObject(), false);
            stream.Write(data, 0, size);
            handle.Free();
        }

        /// <summary>
        /// Returns the "Library Persistent ID" from the desktop iTunes library XML. A missing file,
        /// a missing key or any error while parsing gives an empty string.
        /// </summary>
        public string ReadiTunesLibraryID()
        {
            string myMusicPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            string iTunesLibraryPath = Path.Combine(myMusicPath, MediaDBRepairHelper.iTunesLibraryXmlPath);
            if (File.Exists(iTunesLibraryPath))
            {
                try
                {
                    NSDictionary iTunesLibrary = NSDictionary.FromFile(iTunesLibraryPath);
                    object id;
                    if (iTunesLibrary.TryGetValue(@"Library Persistent ID", out id))
                    {
                        return id.ToString();
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("ReadiTunesLibraryID error: " + e.Message);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The comparison is a case-sensitive prefix test against protectedFiles; null or empty
        /// paths are not protected.
        /// </summary>
        bool IsProtectedFile(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                foreach (string protectedPath in protectedFiles)
                {
                    if (path.StartsWith(protectedPath))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An entry ending in '*' matches by prefix and sets protectSub, so the caller skips the
        /// contents as well. Any other entry must equal the path, ignoring case, and leaves
        /// protectSub false, so only the folder itself is kept.
        /// </summary>
        bool IsProtectedFolder(string path, out bool protectSub)
        {
            protectSub = false;
            if (!string.IsNullOrEmpty(path))
            {
                foreach (string protectedPath in protectedFolders)
                {
                    if (protectedPath[protectedPath.Length - 1] == '*')
                    {
                        string prefix = protectedPath.Remove(protectedPath.Length - 1);
                        if (path.StartsWith(prefix))
                        {
                            protectSub = true;
                            return true;
                        }
                    }
                    else if (String.Equals(path, protectedPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        bool DeleteDeviceFile(string path)
        {
            bool result = this.fileSystem.DeleteFile(path);
            Trace.WriteLine(string.Format("Delete device file: {0} ({1})", path, result));
            return result;
        }

        bool DeleteDeviceFolder(string path)
        {
            bool result = this.fileSystem.DeleteDirectory(path);
            Trace.WriteLine(string.Format("Delete device folder: {0} ({1})", path, result));
            return result;
        }

        /// <summary>
        /// Streams the local file to the device in 64 KB chunks. Any exception is logged and turned
        /// into false instead of propagating.
        /// </summary>
        bool CopyFileToDevice(string srcPath, string destPath)
        {
            try
            {
                using (Stream stream = this.fileSystem.Create(destPath))
                {
                    using (FileStream fileStream = new FileStream(srcPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        byte[] data = new byte[65536];
                        int readed;
                        while ((readed = fileStream.Read(data, 0, data.Length)) > 0)
                        {
                            stream.Write(data, 0, readed);
                        }
                    }
                }

                Trace.WriteLine(string.Format("Copy {0} to device success.", destPath));
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Copy {0} to device fail: ", destPath) + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Recursively deletes unprotected files and folders under devicePath. It returns true only
        /// if every deletion succeeded, but it keeps going after a failure.
        /// </summary>
        bool ClearDeviceFiles(string devicePath)
        {
            bool result = true;
            ICollection<string> files = this.fileSystem.GetFiles(devicePath, AFCFileType.File);
            foreach (string file in files)
            {
                if (!this.IsProtectedFile(file))
                {
                    result &= this.DeleteDeviceFile(file);
                }
            }

            ICollection<string> folders = this.fileSystem.GetDirectories(devicePath);
            foreach (string folder in folders)
            {
                bool protectSub;
                bool protectedFolder = this.IsProtectedFolder(folder, out protectSub);
                bool subResult;
                // Contents of a folder matched by a '*' entry are not cleared; other folders are
                // emptied first.
                if (!protectSub)
                {
                    subResult = this.ClearDeviceFiles(folder);
                }
                else
                {
                    subResult = true;
                }
                // A folder is removed only after its contents were cleared. A failed deletion
                // inside it leaves it in place, and protected folders are never removed.
                if (subResult && !protectedFolder)
                {
                    subResult = this.DeleteDeviceFolder(folder);
                }
                result &= subResult;
            }

            return result;
        }

        /// <summary>
        /// Files that do not exist are skipped, so they do not count as failures.
        /// </summary>
        bool DeleteDeviceFiles(string[] files)
        {
            bool result = true;
            foreach (string file in files)
            {
                if (this.fileSystem.FileExists(file))
                {
                    result &= this.DeleteDeviceFile(file);
                }
            }

            return result;
        }

        /// <summary>
        /// If the extraction produced exactly one subfolder named iTunes_Control, its contents map
        /// onto the device root. Otherwise the temp folder's contents are copied directly, so
        /// either archive layout ends up in /iTunes_Control/.
        /// </summary>
        bool CopyVirginFilesToDevice(string sourceFolder, string destFolder)
        {
            DirectoryInfo tempInfo = new DirectoryInfo(sourceFolder);
            DirectoryInfo[] subFolders = tempInfo.GetDirectories();
            if (subFolders.Length == 1 && string.Compare(subFolders[0].Name, iTunesControl, true) == 0)
                return CopyFoldersToDevice(subFolders[0], destFolder);
            else
                return CopyFoldersToDevice(tempInfo, destFolder);//copy files in the folder self
        }

        /// <summary>
        /// Mirrors the local tree onto the device and creates each destination folder first;
        /// failing to create one returns false for that branch. Failures elsewhere are collected
        /// into the result without stopping the copy.
        /// </summary>
        bool CopyFoldersToDevice(DirectoryInfo sourceFolder, string destFolder)
        {
            bool result = true;
            if (!this.fileSystem.DirectoryExists(destFolder) && !this.fileSystem.CreateDirectory(destFolder))
            {
                return false;
            }
            foreach (FileInfo file in sourceFolder.GetFiles())
            {
                string destFilePath = UnixPath.Combine(destFolder, file.Name);
                try
                {
                    // Only files the device reports with a length of zero or less are written, so
                    // existing non-empty files are never overwritten.
                    if (this.fileSystem.GetFileLength(destFilePath) <= 0)
                    {
                        result &= this.CopyFileToDevice(file.FullName, destFilePath);
                    }
                }
                catch (Exception e)
                {
                    result = false;
                    Trace.WriteLine("Copy virgin iTunes_Control file to device error: " + e.Message);
                }
            }

            foreach (DirectoryInfo subFolder in sourceFolder.GetDirectories())
            {
                string destSubFolder = UnixPath.Combine(destFolder, subFolder.Name);
                result &= this.CopyFoldersToDevice(subFolder, destSubFolder);
            }
            return result;
        }

        /// <summary>
        /// Accepts null or empty paths and swallows deletion errors, so it can run from finally
        /// blocks without throwing.
        /// </summary>
        void ClearFolder(string path)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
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


        /// <summary>
        /// Set only by Check, from the length of iTunesCDB.
        /// </summary>
        public bool NeedRepeariTunesCDB
        {
            get
            {
                return this.iTunesCDBDamaged;
            }
        }

       

        /// <summary>
        /// 是否需要修复.
        /// </summary>
        public bool NeedRepair
        {
            // True when either the media database or iTunesPrefs was found damaged by the last
            // Check or repair.
            get
            {
                return this.mediaDBDamaged || this.iTunesPrefsDamaged;
            }
        }

        /// <summary>
        /// 是否可以自动修复.
        /// </summary>
        public bool CanAutoRepair
        {
            // Uses the same test as NeedRepair.
            get
            {
                return this.mediaDBDamaged || this.iTunesPrefsDamaged;
            }
        }
    }
}

/*
 * Backs up and restores the device's photo library folders, /Photos and /PhotoData, to a
 * per-device folder on the PC, named by serial number under the application data path. Backup runs
 * only on iOS 6 or later. It wipes any old copy, pulls both device folders recursively, and
 * discards the partial copy if a copy fails or CancelBackup was called. Restore empties both
 * device folders and pushes the saved tree back to the device root. The hasBackup flag ties these
 * together: it is read from disk in the constructor, set by Backup and cleared by DeleteBackup.
 */
using System;
using System.IO;
using System.Linq;

using System.Diagnostics;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Configuration;


namespace ZALRELIN.Device.IOS.Photos
{
    /// <summary>
    /// 损坏照片数据库修复辅助类
    /// </summary>
    sealed class PhotoDBRepairHelper {
        /// <summary>
        /// Folder name under the application data path. The per-device backup folder is created
        /// beneath it.
        /// </summary>
        const string PhotoDataBackup = "PhotoDataBackup";

        const string iOSPhotoDataPath = "/PhotoData";
        const string iOSPhotosPath = "/Photos";

        /// <summary>
        /// When device or its BaseDevice is null at construction, fileSystem and backupPath stay
        /// null. Backup and Restore then fetch the file service again before use.
        /// </summary>
        IOSDevice device;
        AFCFileService fileSystem;

        /// <summary>
        /// 是否已经完成备份
        /// </summary>
        bool hasBackup;

        /// <summary>
        /// Local backup root, for example &lt;MyAppDataPath&gt;\PhotoDataBackup\&lt;serial&gt;. The
        /// backed-up folders sit under it as Photos and PhotoData.
        /// </summary>
        string backupPath;

        public PhotoDBRepairHelper(IOSDevice device) {
            this.device = device;
            if (device != null && device.BaseDevice != null) {
                this.fileSystem = device.BaseDevice.FileService;

                backupPath = System.IO.Path.Combine(System.IO.Path.Combine(BaseConfig.MyAppDataPath, PhotoDataBackup), device.BaseDevice.Info.SerialNumber);
                hasBackup = CheckBackup();
            }
        }

        /// <summary>
        /// 删除备份文件
        /// </summary>
        public void DeleteBackup() {
            // Clearing the flag happens even if ClearFolder failed to delete, because ClearFolder
            // swallows exceptions.
            if (hasBackup) {
                ClearFolder(backupPath);
                hasBackup = false;
            }
        }

        /// <summary>
        /// Set by CancelBackup and polled between files and folders in CopyFilesFromDevice. Backup
        /// resets it at start and in its finally block.
        /// </summary>
        bool isCancelled;

        /// <summary>
        /// Device folders that Backup does not copy. IsSkipFolder compares against the whole path.
        /// </summary>
        string[] skipFolders = new string[] { "/PhotoData/Temp" };

        bool CheckBackup() {
            // A backup counts only if the PhotoData subfolder exists, so a folder holding only
            // Photos is not treated as a backup.
            return !string.IsNullOrEmpty(backupPath) && Directory.Exists(backupPath) &&
                Directory.Exists(System.IO.Path.Combine(backupPath, "PhotoData"));
        }

        /// <summary>
        /// 检查并备份手机数据库
        /// </summary>
        /// <returns></returns>
        public bool CheckAndBackup() {
            // An existing backup is kept, not refreshed; Backup is called only when none is found
            // on disk.
            if (!CheckBackup())
                return Backup();

            return HasBackup;
        }

        /// <summary>
        /// 取消备份
        /// </summary>
        public void CancelBackup() {
            isCancelled = true;
        }

        /// <summary>
        /// 备份数据库相关文件
        /// </summary>
        public bool Backup() {
            if (device != null && device.BaseDevice != null)
                fileSystem = device.BaseDevice.FileService;

            if (fileSystem != null) {
                Trace.WriteLine("Backup Photo Library Start: deviceName = " + device.DeviceInfo.DisplayName);

                try {
                    isCancelled = false;
                    // Devices below iOS 6 skip the whole copy and fall through to return false.
                    if(device.DeviceInfo.OSVersionCode.Major >= 6) {
                        // Removes any earlier or partial backup so stale files do not mix with the
                        // new copy.
                        ClearFolder(backupPath);

                        // Each call places the source under a subfolder named after its last
                        // segment, for example /Photos becomes <backupPath>\Photos.
                        bool copied = CopyFilesFromDevice(iOSPhotosPath, backupPath);
                        copied &= CopyFilesFromDevice(iOSPhotoDataPath, backupPath);

                        // The flag is set before the result check so that DeleteBackup, which acts
                        // only when hasBackup is true, really removes the partial copy on failure
                        // or cancel.
                        hasBackup = true;
                        if (!copied || isCancelled) {
                            DeleteBackup();
                            return false;
                        }
                        Trace.WriteLine("Backup Photo Library Completed: " );
                        return true;
                    }
                } catch (Exception ex) {
                    Trace.WriteLine("Backup Photo Library Error: " + ex.Message);
                    Trace.Write(ex.StackTrace);
                } finally{
                    // Covers a cancel that arrives after the check above or during an exception.
                    // The partial backup is removed and the flag reset so the next Backup starts
                    // clean.
                    if (isCancelled){
                        isCancelled = false;
                        DeleteBackup();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 还原数据库相关文件
        /// </summary>
        public bool Restore() {
            if (device != null && device.BaseDevice != null)
                fileSystem = device.BaseDevice.FileService;

            // Requires both the hasBackup flag and the folder still existing on disk.
            if (fileSystem != null && hasBackup && Directory.Exists(this.backupPath)) {
                bool r;
                try {
                    // 清空手机数据库相关文件
                    ClearDeviceFiles(iOSPhotoDataPath);
                    ClearDeviceFiles(iOSPhotosPath);
                    // Copying to the device root maps <backupPath>\Photos to /Photos and
                    // <backupPath>\PhotoData to /PhotoData.
                    r = CopyFilesToDevice(this.backupPath, "/");
                } finally {
                    // Runs whether the copy succeeded or threw. The photo manager's sync state is
                    // set to Cancelled after every restore attempt.
                    device.PhotoManager.SyncState = ZALRELIN.Device.SyncState.Cancelled;

                    // 退出修复
                    isCancelled = false;
                }
                return r;
            }

            return false;
        }


        bool IsSkipFolder(string path) {
            if (!string.IsNullOrEmpty(path)) {
                foreach (string sp in skipFolders) {
                    // The match ignores case but needs the full path, so /PhotoData/Temp matches
                    // and a nested Temp elsewhere does not.
                    if (string.Equals(path, sp, StringComparison.InvariantCultureIgnoreCase)) {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Recursively deletes files and then subdirectories under devicePath, keeping devicePath
        /// itself. It returns false if any delete failed.
        /// </summary>
        bool ClearDeviceFiles(string devicePath) {
            bool r = true;
            
            // remove all the option files
            foreach (string filename in fileSystem.GetFiles(devicePath, ZALRELIN.Device.IOS.Protocols.AFCFileType.File)) {
                r &= fileSystem.DeleteFile(filename);
            }

            // remove all the directory
            foreach (string dirname in fileSystem.GetDirectories(devicePath)) {
                bool dr = ClearDeviceFiles(dirname);
               
                // A directory is deleted only when all its contents were removed, since deleting a
                // non-empty directory would not succeed.
                if (dr)
                    dr = fileSystem.DeleteDirectory(dirname);

                r &= dr;
            }
            return r;
        }

        bool DeleteDeviceFiles(string[] files) {
            bool r = true;
            foreach (string s in files) {
                if (fileSystem.FileExists(s)) {
                    r &= fileSystem.DeleteFile(s);
                }
            }
            return r;
        }

        bool CopyFilesFromDevice(string sourceFolder, string destFolder) {
            bool r = true;
            if (fileSystem.DirectoryExists(sourceFolder)) {
                // Appends the source folder's last segment. Recursive calls pass the parent's
                // destination, so the device tree is mirrored level by level.
                destFolder = Path.Combine(destFolder, Path.GetFileName(sourceFolder));
                DirectoryInfo dir = new DirectoryInfo(destFolder);

                if (!dir.Exists)
                    dir.Create();

                // 拷贝子文件
                foreach (string sfile in fileSystem.GetFiles(sourceFolder)) {
                    // Cancellation is checked before each file and folder. A cancelled copy
                    // returns false at once and may leave a partial tree.
                    if (isCancelled)
                        return false;
                    string dfile = Path.Combine(destFolder, Path.GetFileName(sfile));
                    try {
                        using (Stream sourceStream = fileSystem.OpenRead(sfile)){
                            // FileMode.Create overwrites a file of the same name left from an
                            // earlier copy.
                            using (Stream destStream = new FileStream(dfile, FileMode.Create, FileAccess.ReadWrite, FileShare.None)) {
                                CopyStream(sourceStream, destStream);
                            }
                        }
                    }
                    catch (Exception ex) {
                        Trace.WriteLine(string.Format("Copy file from device {0} to pc {1} error: ", sfile, dfile) + ex.Message);
                        // A failed file is logged and the copy continues with the next file. Only
                        // the overall result turns false.
                        r = false;
                    }
                }

                // 拷贝子文件夹
                foreach (string sfolder in fileSystem.GetDirectories(sourceFolder)) {
                    if (isCancelled)
                        return false;
                    if (IsSkipFolder(sfolder))
                        continue;

                    string dfolder = destFolder;
                    try{
                        r &= CopyFilesFromDevice(sfolder, dfolder);
                    }
                    catch(Exception ex){
                        Trace.WriteLine(string.Format("Copy folder from device {0} to pc {1} error: ", sfolder, dfolder) + ex.Message);
                        r = false;
                    }
                }
            }
            return r;
        }


        bool CopyFilesToDevice(string sourceFolder, string destFolder) {
            DirectoryInfo dir = new DirectoryInfo(sourceFolder);
            return CopyFoldersToDevice(dir, destFolder);
        }

        /// <summary>
        /// Mirrors a local directory tree onto the device. It creates each missing destination
        /// folder except the root "/" and returns false if any file copy or folder creation failed.
        /// </summary>
        bool CopyFoldersToDevice(DirectoryInfo sourceFolder, string destFolder) {
            bool r = true;

            if (destFolder != "/" && !fileSystem.DirectoryExists(destFolder)) {
                // If a device folder cannot be created, that whole subtree is skipped and reported
                // as a failure.
                if (!fileSystem.CreateDirectory(destFolder))
                    return false;
            }

            foreach (FileInfo file in sourceFolder.GetFiles()) {
                string dfile = UnixPath.Combine(destFolder, file.Name);
               
                try {
                    using (Stream destStream = fileSystem.Create(dfile)) {
                        using (FileStream sourceStream = file.OpenRead()) {
                            CopyStream(sourceStream, destStream);
                        }
                    }

                    r &= true;
                }
                catch (Exception ex){
                    // A failing file does not stop the loop. The remaining files and subfolders
                    // are still copied.
                    r = false;
                    Trace.WriteLine("Copy Photos file to device error: " + ex.Message);
                }
            }

            foreach (DirectoryInfo subfolder in sourceFolder.GetDirectories()) {
                string dfolder = UnixPath.Combine(destFolder, subfolder.Name);
                r &= CopyFoldersToDevice(subfolder, dfolder);
            }

            return r;
        }

        /// <summary>
        /// Copies until Read returns 0, writing only the bytes actually read in each pass so the
        /// final short chunk is not padded.
        /// </summary>
        void CopyStream(Stream sourceStream, Stream destStream) {
            byte[] buffer = new byte[8196];

            int len;
            while ((len = sourceStream.Read(buffer, 0, buffer.Length)) > 0) {
                destStream.Write(buffer, 0, len);
            }
        }

        /// <summary>
        /// Deletes the folder recursively. Any error, such as a file still in use, is ignored and
        /// may leave files behind.
        /// </summary>
        void ClearFolder(string path) {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path)) {
                try {
                    Directory.Delete(path, true);
                } catch { }
            }
        }

        public bool HasBackup {
            get {
                return hasBackup;
            }
        }
    }
}

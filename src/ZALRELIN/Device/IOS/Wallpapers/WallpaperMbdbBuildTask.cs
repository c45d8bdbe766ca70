/*
 * Writes the backup records that a restore needs in order to put wallpaper files back into the
 * device's HomeDomain. OnWork does not call the base build. It only runs UpdateWallpaperDbRecord,
 * which adds directory records for the domain root, Library, Library/Preferences and
 * Library/SpringBoard. It then adds a file record for the springboard preferences plist and for
 * each home or lock background image and thumbnail found in the local source. Each file is looked
 * up by the backup path the device derives from domain and relative path, and files that are not
 * there get no record. The task always reports success.
 */
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Wallpapers
{
    class WallpaperMbdbBuildTask : MbdbBuildTask
    {
        public WallpaperMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, SyncCompletedHandler completed, object userState)
            : base(device, localsource, storage, completed, userState)
        {
        }

        protected override bool OnWork(object workUserState)
        {
            this.UpdateWallpaperDbRecord();
            // True is returned even when no file record was added, for example when the local
            // source holds none of the wallpaper files and only directory records are written.
            return true;
        }

        void UpdateWallpaperDbRecord()
        {
            //HomeDomain-Library/Preferences/com.apple.springboard.plist
            //HomeDomain-Library/SpringBoard/

            string domain = "HomeDomain";
            string basePath = string.Empty;
            // The domain root and Library share one protection class. The Preferences and
            // SpringBoard folders use a different one.
            base.AddDirRecord(domain, basePath, null, MbdbProtectionClass.NSFileProtectionCompleteUnlessOpen, 0x41c9);

            basePath = "Library";
            base.AddDirRecord(domain, basePath, null, MbdbProtectionClass.NSFileProtectionCompleteUnlessOpen, 0x41c9);

            basePath = "Library/Preferences";
            base.AddDirRecord(domain, basePath, null, MbdbProtectionClass.NSFileProtectionCompleteUntilFirstUserAuthentication, 0x41c0);

            basePath = "Library/SpringBoard";
            base.AddDirRecord(domain, basePath, null, MbdbProtectionClass.NSFileProtectionCompleteUntilFirstUserAuthentication, 0x41c0);

            // The local file must already be stored under its backup name, because it is found by
            // GetBackupFilePath for the domain and relative path rather than by the plain path.
            IMutableFileInfo fileInfo = this.localsource.GetFile(this.device.BaseDevice.GetBackupFilePath(domain, "Library/Preferences/com.apple.springboard.plist"));
            if (fileInfo.Exists)
            {
                // The relative path recorded here is the plain device path, not the backup name
                // used for the lookup.
                this.AddFileRecord(domain, "Library/Preferences/com.apple.springboard.plist", fileInfo, MbdbProtectionClass.NSFileProtectionCompleteUntilFirstUserAuthentication, true, 0x8180);
            }

            basePath = "Library/SpringBoard";
            base.AddDirRecord(domain, basePath, null, MbdbProtectionClass.NSFileProtectionCompleteUntilFirstUserAuthentication, 0x41ed);

            // Each image is checked on its own, so a device with only a home background and no
            // lock background still gets records for the files it has.
            fileInfo = this.localsource.GetFile(this.device.BaseDevice.GetBackupFilePath(domain, "Library/SpringBoard/OriginalHomeBackground.cpbitmap"));
            if (fileInfo.Exists)
            {
                this.AddFileRecord(domain, "Library/SpringBoard/OriginalHomeBackground.cpbitmap", fileInfo, MbdbProtectionClass.NSFileProtectionCompleteUntilFirstUserAuthentication, true, 0x8180);
            }

            fileInfo = this.localsource.GetFile(this.device.BaseDevice.GetBackupFilePath(domain, "Library/SpringBoard/HomeBackground.cpbitmap"));
            if (fileInfo.Exists)
            {
                this.AddFileRecord(domain, "Library/SpringBoard/HomeBackground.cpbitmap", fileInfo, MbdbProtectionClass.NSFileProtectionCompleteUntilFirstUserAuthentication, true, 0x8180);
            }

            fileInfo = this.localsource.GetFile(this.device.BaseDevice.GetBackupFilePath(domain, "Library/SpringBoard/HomeBackgroundThumbnail.jpg"));
            if (fileInfo.Exists)
            {
                this.AddFileRecord(domain, "Library/SpringBoard/HomeBackgroundThumbnail.jpg", fileInfo, MbdbProtectionClass.NSFileProtectionCompleteUntilFirstUserAuthentication, true, 0x8180);
            }

            fileInfo = this.localsource.GetFile(this.device.BaseDevice.GetBackupFilePath(domain, "Library/SpringBoard/OriginalLockBackground.cpbitmap"));
            if (fileInfo.Exists)
            {
                this.AddFileRecord(domain, "Library/SpringBoard/OriginalLockBackground.cpbitmap", fileInfo, MbdbProtectionClass.NSFileProtectionCompleteUntilFirstUserAuthentication, true, 0x8180);
            }

            fileInfo = this.localsource.GetFile(this.device.BaseDevice.GetBackupFilePath(domain, "Library/SpringBoard/LockBackground.cpbitmap"));
            if (fileInfo.Exists)
            {
                this.AddFileRecord(domain, "Library/SpringBoard/LockBackground.cpbitmap", fileInfo, MbdbProtectionClass.NSFileProtectionCompleteUntilFirstUserAuthentication, true, 0x8180);
            }

            fileInfo = this.localsource.GetFile(this.device.BaseDevice.GetBackupFilePath(domain, "Library/SpringBoard/LockBackgroundThumbnail.jpg"));
            if (fileInfo.Exists)
            {
                this.AddFileRecord(domain, "Library/SpringBoard/LockBackgroundThumbnail.jpg", fileInfo, MbdbProtectionClass.NSFileProtectionCompleteUntilFirstUserAuthentication, true, 0x8180);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The database pull: gets the device's copy of the databases of one kind of data (a
    /// resource key) by a backup. The backup handler of that kind is added to the device's
    /// BackupManager with the given local folder as its storage; the task completes when the
    /// handler has the files it needs (or when the backup ends). The files land in the device's
    /// backup folder (DefaultIOSBackupFolder/UDID/[xx/]fileid), and the copies the handler names in
    /// the local folder.
    /// </summary>
    internal class GetUserDatabasesTask : AsyncTask
    {
        /// <summary>
        /// Contacts: AddressBook.sqlitedb, AddressBookImages.sqlitedb and Accounts3.sqlite of
        /// HomeDomain.
        /// </summary>
        private static readonly string[] contactFiles =
        {
            "31bb7ba8914766d4ba40d6dfb6113c8b614be442",
            "cd6702cea29fe89cf280a76794405adb17f9a0ee",
            "943624fd13e27b800cc6d9ce1100c22356ee365c"
        };

        private readonly IOSDevice device;
        private readonly AMDeviceResKey key;
        private readonly string localFolder;
        private readonly List<BackupHandler> handlers = new List<BackupHandler>();

        /// <summary>
        /// Raised once every handler of the pull has completed, before Completed.
        /// </summary>
        public event SyncCompletedHandler AllCompleted;

        public GetUserDatabasesTask(IOSDevice device, AMDeviceResKey key, string localFolder)
            : this(device, key, localFolder, null, null)
        {
        }

        public GetUserDatabasesTask(IOSDevice device, AMDeviceResKey key, string localFolder,
            SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
            this.key = key;
            this.localFolder = localFolder;
        }

        /// <summary>
        /// The device paths of the message attachments the pull found (null when the key does not
        /// include the messages).
        /// </summary>
        public IList<string> AttachmentFiles
        {
            get
            {
                foreach (BackupHandler handler in handlers)
                {
                    SMSBackupHandler sms = handler as SMSBackupHandler;
                    if (sms != null)
                    {
                        return sms.AttachmentFiles;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The handlers of each kind of data in the key (a key may combine several kinds).
        /// </summary>
        private static IEnumerable<BackupHandler> CreateHandlers(AMDevice device, AMDeviceResKey key)
        {
            if (Has(key, AMDeviceResKey.MobileSMS))
                yield return new SMSBackupHandler(device);
            if (Has(key, AMDeviceResKey.AMDeviceCommunication))
            {
                Dictionary<string, string> needFiles = new Dictionary<string, string>();
                foreach (string fileId in contactFiles)
                {
                    needFiles[fileId] = fileId;
                }
                yield return new BackupHandler(needFiles, null, BackupHandler.CompleteWhith.NeedFiles);
            }
            if (Has(key, AMDeviceResKey.VirtualDevice_DE))
                yield return new BookmarkBackupHandler(device);
            if (Has(key, AMDeviceResKey.MediaSync))
                yield return new BrowserHistoryBackupHandler(device);
            if (Has(key, AMDeviceResKey.HomeDomainLibraryCallHistory))
                yield return new CalllogBackupHandler(device);
            if (Has(key, AMDeviceResKey.IOS_CALENDAR) || Has(key, AMDeviceResKey.WFAppDomain))
                yield return new CalendarBackupHandler(device);
            if (Has(key, AMDeviceResKey.Notes))
                yield return new NotesBackupHandler(device);
            if (Has(key, AMDeviceResKey.VoicemailSound))
                yield return new VoicemailBackupHandler(device);
            if (Has(key, AMDeviceResKey.MobileWallpaper))
                yield return new Wallpapers.WallpaperBackupHandler(device);
            if (Has(key, AMDeviceResKey.RingtonePrefsDB))
                yield return new RingtoneBackupHandler(device);
            if (Has(key, AMDeviceResKey.BlockList))
                yield return new BlockedCallListBackupHandler(device);
            if (Has(key, AMDeviceResKey.ALARM))
                yield return new AlarmClockBackupHandler(device);
            if (Has(key, AMDeviceResKey.MobileOperate))
                yield return new CameraPhotoBackupHandler(device);
            if (Has(key, AMDeviceResKey.MediaVoiceMemos))
                yield return new RecordingBackupHandler(device);
            if (Has(key, AMDeviceResKey.WeChat))
                yield return new WeChatBackupHandler(device);
            if (Has(key, AMDeviceResKey.Kik))
                yield return new KikBackupHandler(device);
            if (Has(key, AMDeviceResKey.Line))
                yield return new LineBackupHandler(device);
            if (Has(key, AMDeviceResKey.Viber))
                yield return new ViberBackupHandler(device);
            if (Has(key, AMDeviceResKey.USER_RES))
                yield return new WhatsappBackupHandler(device);
        }

        private static bool Has(AMDeviceResKey key, AMDeviceResKey kind)
        {
            return kind != 0 && (key & kind) == kind;
        }

        protected override bool OnWork(object workUserState)
        {
            AMDevice baseDevice = device.BaseDevice;
            BackupManager manager = device.BackupManager;
            // Pulls of the same data wait for each other, so a copy is not read while rewritten.
            baseDevice.BeginLockRes(key);
            try
            {
                manager.BeginUpdate();
                try
                {
                    foreach (BackupHandler handler in CreateHandlers(baseDevice, key))
                    {
                        handlers.Add(manager.CheckAddHandler(handler, localFolder));
                    }
                }
                finally
                {
                    manager.EndUpdate();
                }
                if (handlers.Count == 0)
                {
                    ErrorText = "No backup handler for " + key;
                    return false;
                }

                bool success = true;
                double weight = 1d / handlers.Count;
                foreach (BackupHandler handler in handlers)
                {
                    success &= WaitTaskDone(handler, weight);
                }
                return success;
            }
            finally
            {
                baseDevice.EndLockRes(key);
            }
        }

        public override void Cancel()
        {
            foreach (BackupHandler handler in handlers.ToArray())
            {
                handler.Cancel();
            }
            base.Cancel();
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            SyncCompletedHandler handler = AllCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
            base.OnCompleted(e);
        }
    }
}

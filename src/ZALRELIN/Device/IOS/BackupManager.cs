using System;
using System.Collections.Generic;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Runs the device's backups for the managers that read data from the backup. A manager adds
    /// a backup handler (CheckAddHandler, between BeginUpdate and EndUpdate) and waits for it;
    /// the handlers added while no backup runs go into the next backup, which starts at the last
    /// EndUpdate. Each backup writes into the device's backup folder
    /// (DefaultIOSBackupFolder/UDID) and copies what a handler asks for into its storage folder.
    /// </summary>
    internal class BackupManager : IMobileBackupManager, IDisposable
    {
        private readonly IOSDevice device;
        private readonly object syncRoot = new object();
        private readonly List<KeyValuePair<BackupHandler, string>> pending = new List<KeyValuePair<BackupHandler, string>>();
        private HandlableBackupTask running;
        private int updateCount;
        private bool disposed;

        public BackupManager(IOSDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// True while a backup runs.
        /// </summary>
        public bool InBackupMode
        {
            get { return running != null; }
        }

        /// <summary>
        /// The device's backup folder.
        /// </summary>
        public string GetBackupPath()
        {
            return System.IO.Path.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, device.BaseDevice.UDID);
        }

        /// <summary>
        /// The path of a backup file relative to the backup folder (from iOS 10 under the
        /// subfolder named by the first two characters of the id).
        /// </summary>
        public string GetBackupFilePath(string fileId)
        {
            return device.BaseDevice.GetBackupFilePath(fileId);
        }

        public void BeginUpdate()
        {
            lock (syncRoot)
            {
                updateCount++;
            }
        }

        public void EndUpdate()
        {
            lock (syncRoot)
            {
                if (updateCount > 0)
                {
                    updateCount--;
                }
                CheckStartBackup();
            }
        }

        /// <summary>
        /// Adds a handler whose copies go to the device's folder under the local temp path. A
        /// handler of the same type already waiting for a backup is returned instead.
        /// </summary>
        public BackupHandler CheckAddHandler(BackupHandler handler)
        {
            return CheckAddHandler(handler, System.IO.Path.Combine(IOSConfig.LocalTempPath, device.BaseDevice.UDID));
        }

        /// <summary>
        /// Adds a handler whose copies go to the given storage folder; a waiting handler of the
        /// same type for the same folder is returned instead.
        /// </summary>
        public BackupHandler CheckAddHandler(BackupHandler handler, string storageFolder)
        {
            lock (syncRoot)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException("BackupManager");
                }
                foreach (KeyValuePair<BackupHandler, string> item in pending)
                {
                    if (item.Key.GetType() == handler.GetType() && string.Equals(item.Value, storageFolder))
                    {
                        return item.Key;
                    }
                }
                pending.Add(new KeyValuePair<BackupHandler, string>(handler, storageFolder));
                CheckStartBackup();
                return handler;
            }
        }

        /// <summary>
        /// Starts a backup for the waiting handlers of one storage folder, unless a backup runs
        /// or an update is open.
        /// </summary>
        private void CheckStartBackup()
        {
            if (updateCount > 0 || running != null || pending.Count == 0 || disposed)
            {
                return;
            }
            string storageFolder = pending[0].Value;
            List<BackupHandler> handlers = new List<BackupHandler>();
            pending.RemoveAll(item =>
            {
                if (!string.Equals(item.Value, storageFolder))
                {
                    return false;
                }
                handlers.Add(item.Key);
                return true;
            });
            running = new HandlableBackupTask(device.BaseDevice, new DirectorySource(GetBackupPath()),
                new DirectoryStorage(storageFolder), handlers, OnBackupCompleted, null);
            running.Start();
        }

        private void OnBackupCompleted(object sender, SyncCompletedEventArgs e)
        {
            lock (syncRoot)
            {
                running = null;
                CheckStartBackup();
            }
        }

        public void Dispose()
        {
            HandlableBackupTask task;
            List<KeyValuePair<BackupHandler, string>> waiting;
            lock (syncRoot)
            {
                disposed = true;
                task = running;
                waiting = new List<KeyValuePair<BackupHandler, string>>(pending);
                pending.Clear();
            }
            if (task != null)
            {
                task.Cancel();
            }
            foreach (KeyValuePair<BackupHandler, string> item in waiting)
            {
                item.Key.SetHandled(false);
            }
        }
    }
}

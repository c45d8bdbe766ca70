using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Writes data to the device by restoring a backup: the *MbdbBuildTask classes add records to
    /// ManifestFiles and copy their files into the restore folder, GetRestoreTask restores that
    /// folder to the device, and WaitReboot waits for the device to come back after the restore.
    /// </summary>
    internal class RestoreManager : IMobileRestoreManager, IDisposable
    {
        private readonly IOSDevice device;
        private readonly Dictionary<string, Protocols.MBFileRecord> manifestFiles = new Dictionary<string, Protocols.MBFileRecord>();
        private readonly object syncRoot = new object();
        private RestoreTask running;

        public RestoreManager(IOSDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// The records of the backup being built for the next restore, by file id; shared by all
        /// build tasks.
        /// </summary>
        public Dictionary<string, Protocols.MBFileRecord> ManifestFiles
        {
            get { return manifestFiles; }
        }

        /// <summary>
        /// True while a restore runs.
        /// </summary>
        public bool InRestoreMode
        {
            get { return running != null; }
        }

        public IAsyncTask GetRestoreTask(IMutableDirectoryInfo source, IMutableDirectoryInfo storage)
        {
            return GetRestoreTask(source, storage, null, null);
        }

        /// <summary>
        /// A task that restores the backup in source (the restore folder of the device) to the
        /// device, keeping settings and rebooting it at the end; the records are cleared once it
        /// succeeded.
        /// </summary>
        public IAsyncTask GetRestoreTask(IMutableDirectoryInfo source, IMutableDirectoryInfo storage,
            SyncCompletedHandler completed, object userState)
        {
            RestoreTask task = new RestoreTask(device, new DirectorySource(source.FullName),
                new DirectoryStorage(storage.FullName), null,
                AppleRestoreOptions.RestoreSystemFiles | AppleRestoreOptions.RestoreShouldReboot,
                completed, userState);
            task.Completed += OnRestoreCompleted;
            task.Canceling += delegate { OnRestoreCompleted(task, null); };
            lock (syncRoot)
            {
                running = task;
            }
            return task;
        }

        private void OnRestoreCompleted(object sender, SyncCompletedEventArgs e)
        {
            lock (syncRoot)
            {
                if (running == sender)
                {
                    running = null;
                }
                if (e != null && e.Result == SyncResult.Success)
                {
                    manifestFiles.Clear();
                }
            }
        }

        /// <summary>
        /// Waits, inside the running task, for the device to reboot after a restore and to be
        /// connected again: first for it to go away (at most 60 s), then for it to be ready and
        /// reconnected. With reportStep the wait shows as the "reboot" step of the task.
        /// </summary>
        public void WaitReboot(AsyncTask task, bool reportStep)
        {
            if (reportStep)
            {
                task.OnStepChanging("reboot", TaskStep.BeginExecute);
            }
            bool connected = false;
            AMDevice baseDevice = device.BaseDevice;
            for (int i = 0; i < 60 && baseDevice.IsArrived && task.CanContinue; i++)
            {
                task.Sleep(1000);
            }
            while (task.CanContinue)
            {
                IAsyncTask wait = device.Connection.WaitReady(WaitReadyState.Activated, IntPtr.Zero, ConnectionOptions.None, null, null);
                if (task.ExecuteTask(wait))
                {
                    connected = task.ExecuteTask(device.Connection.BeginConnect(DeviceConnectionToStatus.InActivated, IntPtr.Zero, ConnectionOptions.MutexLock, null, null));
                }
                if (connected)
                {
                    break;
                }
                task.Sleep(3000);
            }
            if (reportStep)
            {
                task.OnStepChanged("reboot", TaskStep.BeginExecute, 0.0, 0, connected ? TaskCompletedStatus.Success : TaskCompletedStatus.Error);
            }
        }

        public void Dispose()
        {
            RestoreTask task = running;
            if (task != null)
            {
                task.Cancel();
            }
            manifestFiles.Clear();
        }
    }
}

using System;
using System.Threading;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Runs the pim jobs as a caller does: starts a job with a completion handler and waits for
    /// it; after a save written by a restore, waits until the rebooted device is back.
    /// </summary>
    internal static class PimJobs
    {
        public static SyncCompletedEventArgs Run(Func<SyncCompletedHandler, IAsyncTask> start)
        {
            SyncCompletedEventArgs args = null;
            ManualResetEvent done = new ManualResetEvent(false);
            start((sender, e) =>
            {
                args = e;
                done.Set();
            });
            Assert.True(done.WaitOne(60000), "the job did not end");
            return args;
        }

        public static void Succeeds(Func<SyncCompletedHandler, IAsyncTask> start)
        {
            SyncCompletedEventArgs e = Run(start);
            Assert.True(e.Result == SyncResult.Success, e.Result + " " + e.ErrorText + " " + e.Error);
        }

        /// <summary>
        /// Drops the host's copy of the pulled databases, so the next load pulls them again (a copy
        /// written in the last seconds would be read as it is; the sample devices share one UDID).
        /// </summary>
        public static void ForgetPulledDatabases(IOSDevice device)
        {
            string pulled = System.IO.Path.Combine(ZALRELIN.Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder,
                device.BaseDevice.UDID);
            if (System.IO.Directory.Exists(pulled))
            {
                System.IO.Directory.Delete(pulled, true);
            }
        }

        /// <summary>A restore ends with the device rebooting: waits until it is connected again.</summary>
        public static void WaitReboot(IOSDevice device)
        {
            AsyncTask wait = AsyncTask.NewTask("reboot", t =>
            {
                device.RestoreManager.WaitReboot(t, false);
                return device.BaseDevice.IsArrived;
            }, null, null);
            wait.Start();
            Assert.True(wait.WaitDone(60000), "the device did not come back");
        }
    }
}

using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    public class StartTests
    {
        [Fact]
        public void ConnectLoadsTheInfoAndUnplugDisposesTheDevice()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                DeviceInfo info = (DeviceInfo)standIn.Device.DeviceInfo;
                Assert.Equal("Stand-in iPhone", info.DisplayName);
                Assert.Equal("12.4.1", info.OSVersion);

                Assert.True(standIn.Unplug());
                // Disposing the device releases its native device handle.
                Assert.False(((ZALRELIN.Device.IOS.IOSDevice)standIn.Device).BaseDevice.IsValid);
            }
        }

        [Fact]
        public void StopRollsBackAMediaCommitBeforeTheDeviceIsReleased()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                bool? releasedAtRollback = null;
                ManualResetEvent running = new ManualResetEvent(false), rolledBack = new ManualResetEvent(false);
                device.MediaTransaction.BeginTransaction();
                device.MediaTransaction.AddTask(AsyncTask.NewTask("upload", t => running.Set() && rolledBack.WaitOne(10000), null, null));
                AsyncTask commit = (AsyncTask)device.MediaTransaction.Commit(-1, null, null);
                commit.Canceling += (sender, e) =>
                {
                    releasedAtRollback = device.BaseDevice.IsDisposing;
                    rolledBack.Set();
                };
                Assert.True(running.WaitOne(10000));

                // Stopping disposes the device: the running commit is cancelled while the device lives.
                DeviceListenerUtils.Stop();
                Assert.False(releasedAtRollback);
            }
        }

        [Fact]
        public void APhonePluggedInLockedConnectsOnceUnlocked()
        {
            using (StandInDevice standIn = new StandInDevice(folder =>
            {
                string locked = Path.Combine(folder, ".locked");
                File.WriteAllText(locked, string.Empty);
                Task.Delay(4000).ContinueWith(t => File.Delete(locked));
            }))
            {
                Assert.True(File.Exists(Path.Combine(standIn.Folder, ".paired")));
            }
        }
    }
}

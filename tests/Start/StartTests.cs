using System.IO;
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

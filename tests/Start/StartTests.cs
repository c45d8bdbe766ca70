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
    }
}

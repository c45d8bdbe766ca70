using System.IO;
using System.Threading;
using Xunit;
using ZALRELIN.Device.IOS.Location;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    public class LocationTests : IClassFixture<StandInDevice>
    {
        private readonly StandInDevice standIn;

        public LocationTests(StandInDevice standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void TheSimulatedLocationReachesTheDevice()
        {
            LocationTask task = new LocationTask(((IOSDevice)standIn.Device).BaseDevice, "31.2304", "121.4737", null, null);
            task.Start();
            Assert.True(task.WaitDone());

            // The device answers nothing; it keeps what it received once the packet is read.
            string path = Path.Combine(standIn.Folder, "simulated_location.plist");
            for (int i = 0; i < 100 && !File.Exists(path); i++)
            {
                Thread.Sleep(50);
            }
            NSDictionary received = NSDictionary.FromFile(path);
            Assert.Equal("31.2304", received.TryGetValue("Latitude", string.Empty));
            Assert.Equal("121.4737", received.TryGetValue("Longitude", string.Empty));
        }
    }
}

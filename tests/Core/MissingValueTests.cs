using System.IO;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Location;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The core jobs on a device that lacks what they read, or is gone.
    /// </summary>
    public class MissingValueTests
    {
        [Fact]
        public void InfoAndStorageFailWithoutTheirDomains()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                string path = Path.Combine(standIn.Folder, "lockdown.plist");
                NSDictionary lockdown = NSDictionary.FromFile(path);
                lockdown.Remove("com.apple.mobile.iTunes");
                lockdown.Remove("com.apple.disk_usage");
                lockdown.Save(path, NSPropertyListFormat.Xml);

                IOSDevice device = (IOSDevice)standIn.Device;
                AsyncTask load = (AsyncTask)device.DeviceInfo.Load(null, null);
                Assert.False(load.WaitDone());
                Assert.Equal("LoadItunesInfo Error", load.ErrorText);
                Assert.Equal(SyncState.Error, device.DeviceInfo.SyncState);

                StorageSpaceInfos storage = new StorageSpaceInfos(device);
                Assert.False(storage.Load(null, null).WaitDone());
                Assert.Equal(SyncState.Unknown, storage.SyncState);
                Assert.Equal(0L, storage.Card.Total);
            }
        }

        [Fact]
        public void LocationFailsOnAnUnpluggedDevice()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                Assert.True(standIn.Unplug());

                LocationTask task = new LocationTask(device.BaseDevice, "31.2304", "121.4737", null, null);
                task.Start();
                Assert.False(task.WaitDone());
                Assert.Null(task.Error);
                Assert.False(File.Exists(Path.Combine(standIn.Folder, "simulated_location.plist")));
            }
        }
    }
}

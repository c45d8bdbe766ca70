using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Device info, rename, storage and statistics, run on the device the program's start hands out.
    /// </summary>
    public class DeviceInfoTests : IClassFixture<StandInDevice>
    {
        private readonly StandInDevice standIn;

        public DeviceInfoTests(StandInDevice standIn)
        {
            this.standIn = standIn;
        }

        private IOSDevice Device
        {
            get { return (IOSDevice)standIn.Device; }
        }

        [Fact]
        public void LoadReadsTheLockdownDomainsAndTheCapabilities()
        {
            IOSDeviceInfo info = Device.DeviceInfo;
            Assert.True(info.Load(null, null).WaitDone());

            Assert.Equal("iPhone10,4", info.ProductType);
            Assert.Equal("iPhone 8", info.Model);
            Assert.Equal("356700000000001", info.IMEI);
            Assert.Equal("76%", info.BatteryLevel);
            Assert.Equal(BatteryStatus.Charging, info.BatteryStatus);
            Assert.Equal("zh-Hans", info.Language);
            Assert.Equal("CN", info.TwoLetterRegionName);
            // The refused afc2 service means no jailbreak.
            Assert.False(info.Jailbreaked);
            // The screen the device reports replaces the one estimated from the product.
            Assert.Equal(new Size(750, 1334), info.ScreenSize);
            Assert.Equal(MediaCategoryType.Custom | MediaCategoryType.Voice,
                info.SupportedMediaCategories & (MediaCategoryType.Custom | MediaCategoryType.Voice));

            // An iPhone on iOS 12: wallpapers, app sync and the emergency backup.
            DeviceCapacitabilities caps = Device.Capacitabilities;
            Assert.Equal(DeviceCapacitabilities.DeviceWallPaperEx | DeviceCapacitabilities.AppSync | DeviceCapacitabilities.EmergenceBackup,
                caps & (DeviceCapacitabilities.DeviceWallPaperEx | DeviceCapacitabilities.AppSync | DeviceCapacitabilities.EmergenceBackup));
        }

        [Fact]
        public void RenameWritesTheDeviceName()
        {
            IOSDeviceInfo info = Device.DeviceInfo;
            info.CustomName = "Renamed iPhone";

            NSDictionary lockdown = NSDictionary.FromFile(Path.Combine(standIn.Folder, "lockdown.plist"));
            Assert.Equal("Renamed iPhone", lockdown.TryGetValue("DeviceName", string.Empty));
            Assert.True(info.Load(null, null).WaitDone());
            Assert.Equal("Renamed iPhone", info.CustomName);
        }

        [Fact]
        public void StorageLoadsTheSystemAndDataPartitions()
        {
            IStorageSpaceInfos storage = Device.StorageInfos;
            Assert.True(((IMobileReadSync)storage).Load(null, null).WaitDone());

            Assert.Equal(4500000000L, storage.Memory.Total);
            Assert.Equal(1200000000L, storage.Memory.Available);
            Assert.Equal(59500000000L, storage.Card.Total);
            Assert.Equal(31250000000L, storage.Card.Available);
            Assert.Equal(28250000000L, ((StorageSpaceInfo)storage.Card).Used);
        }

        [Fact]
        public void StatisticsCountWhatTheDeviceHolds()
        {
            DataStatistics statistics = Device.Statistics;
            Assert.True(statistics.Load(null, null).WaitDone());

            string media = Path.Combine(standIn.Root, "var/mobile/Media");
            Assert.Equal(SyncState.Succeed, statistics.SyncState);
            Assert.Equal(NSPropertyList.FromData(File.ReadAllBytes(Path.Combine(standIn.Folder, "apps.plist"))).ContentArray.Count, statistics.AppInfo.Count);
            Assert.True(statistics.AppInfo.Size > 0);
            Assert.Equal(Directory.GetFiles(Path.Combine(media, "DCIM"), "*", SearchOption.AllDirectories).Length, statistics.Cameras.Count);
            Assert.Equal(Directory.GetFiles(Path.Combine(media, "Books"), "*", SearchOption.AllDirectories).Length, statistics.Books.Count);
            // Photos are the camera roll and the synced photos together.
            Assert.Equal(statistics.Cameras.Count + statistics.Pictures.Count, statistics.Photos.Count);
            Assert.True(statistics.UserData.Size > 0);
        }

        [Fact]
        public void StatisticsEndFailedWhenTheServiceDoesNotStart()
        {
            string noServices = Path.Combine(Path.GetTempPath(), "no-services-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(noServices);
            Environment.SetEnvironmentVariable("IOS_STANDIN_SERVICES", noServices);
            try
            {
                DataStatistics statistics = new DataStatistics(Device);
                Assert.False(statistics.Load(null, null).WaitDone());
                Assert.Equal(SyncState.Fail, statistics.SyncState);
            }
            finally
            {
                Environment.SetEnvironmentVariable("IOS_STANDIN_SERVICES", null);
                Directory.Delete(noServices);
            }
        }

        [Fact]
        public void AJobHoldingAResourceReleasesItWhileAnotherWaitsForIt()
        {
            AMDevice device = Device.BaseDevice;
            ManualResetEvent held = new ManualResetEvent(false);
            Thread holder = new Thread(() =>
            {
                device.BeginLockRes(AMDeviceResKey.Notes);
                held.Set();
                // The waiter is in BeginLockRes by now.
                Thread.Sleep(500);
                device.EndLockRes(AMDeviceResKey.Notes);
            });
            Thread waiter = new Thread(() =>
            {
                held.WaitOne();
                device.BeginLockRes(AMDeviceResKey.Notes);
                device.EndLockRes(AMDeviceResKey.Notes);
            });
            holder.IsBackground = waiter.IsBackground = true;
            holder.Start();
            waiter.Start();
            Assert.True(holder.Join(10000), "the holder could not release the resource");
            Assert.True(waiter.Join(10000), "the waiter never got the resource");
        }
    }
}

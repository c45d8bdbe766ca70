using System.IO;
using Xunit;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Tests
{
    public class DeviceListenerTests : IClassFixture<StandInDevice>
    {
        private readonly StandInDevice standIn;

        public DeviceListenerTests(StandInDevice standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void ALeavingDeviceStaysRegisteredAndItsReturnEndsTheWait()
        {
            AMDevice device = ((IOSDevice)standIn.Device).BaseDevice;
            // Its arrival paired it (the stand-in keeps the pair record) and started a session.
            Assert.True(File.Exists(Path.Combine(standIn.Folder, ".paired")));
            using (IAsyncTask2 arrived = DeviceListener.AddWait(device.UDID, null, null))
            {
                Assert.True(arrived.IsCompleted && arrived.IsSuccess);
            }

            Assert.True(standIn.Unplug());
            Assert.False(device.IsArrived);
            Assert.True(device.IsDetached);
            // The listener ends the waits for a leaving device just after it has told the device's
            // connection, so a wait made in between ends with that leave: wait for one that stays.
            IAsyncTask2 back = DeviceListener.AddWait(device.UDID.ToUpperInvariant(), null, null);
            while (!back.WaitDone(200) && back.IsCompleted)
            {
                back.Dispose();
                back = DeviceListener.AddWait(device.UDID.ToUpperInvariant(), null, null);
            }
            using (back)
            {
                Assert.False(back.IsCompleted);
                File.Delete(Path.Combine(standIn.Folder, ".unplug"));
                Assert.True(back.WaitDone(20000));
                Assert.Same(device, ((AsyncTask)back).Result);
            }
            Assert.True(device.IsArrived);
            Assert.Same(device, DeviceListener.GetDevice(device.UDID));
            using (Session session = device.NewSession)
            {
                Assert.True(session.Started);
            }
        }

        [Fact]
        public void ADeviceThatNeverArrivedHasNoSessionNoServiceAndItsWaitStaysOpen()
        {
            AMDevice none = DeviceListener.GetDevice("00000000000000000000000000000000000000ff");
            Assert.False(none.IsArrived);
            Assert.False(none.Connect());
            using (Session session = none.NewSession)
            {
                Assert.False(session.Started);
                Assert.Null(session.GetValue(string.Empty, "DeviceName"));
            }
            Assert.False(new AFCFileService(none).Start());
            using (IAsyncTask2 wait = DeviceListener.AddWait(none.UDID, null, null))
            {
                Assert.False(wait.WaitDone(200));
            }
        }
    }
}

using System;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    public class SessionTests : IClassFixture<StandInDevice>
    {
        private readonly StandInDevice standIn;

        public SessionTests(StandInDevice standIn)
        {
            this.standIn = standIn;
        }

        private AMDevice Device
        {
            get { return ((IOSDevice)standIn.Device).BaseDevice; }
        }

        [Fact]
        public void LockdownValuesAreReadAndWrittenBack()
        {
            Assert.Equal(new Version(12, 4, 1), Device.OSVersion);
            Assert.Equal("iPhone10,4", Device.ProductType);
            Assert.True(Device.SupportAirTraff);
            Assert.False(Device.BackupWillEncrypt);
            using (Session session = Device.NewSession)
            {
                Assert.True(session.Started);
                Assert.Equal("Stand-in iPhone", session.GetValue(string.Empty, "DeviceName"));
                Assert.Equal(76, session.GetDictValue("com.apple.mobile.battery").TryGetValue("BatteryCurrentCapacity", 0));
                Assert.Null(session.GetValue(string.Empty, "NoSuchKey"));

                Assert.True(session.SetValue(string.Empty, "DeviceName", "Renamed"));
                Assert.True(session.SetValue("com.apple.mobile.backup", "WillEncrypt", true));
                Assert.Equal("Renamed", session.GetValue(string.Empty, "DeviceName"));
            }
            Assert.True(Device.BackupWillEncrypt);
            using (Stream file = File.OpenRead(Path.Combine(standIn.Folder, "lockdown.plist")))
            {
                Assert.Equal("Renamed", NSDictionary.FromStream(file).TryGetValue("DeviceName", string.Empty));
            }
        }

        [Fact]
        public void ALockedDeviceGetsNoSessionAndPairsOnceUnlocked()
        {
            string pairRecord = Path.Combine(standIn.Folder, ".paired");
            string locked = Path.Combine(standIn.Folder, ".locked");
            File.Delete(pairRecord);
            File.WriteAllText(locked, string.Empty);
            try
            {
                using (Session session = Device.NewSession)
                {
                    Assert.False(session.Started);
                }
                Assert.NotEqual(LockdownErrorCode.Success, Device.StartSession());
            }
            finally
            {
                File.Delete(locked);
            }
            using (Session session = Device.NewSession)
            {
                Assert.True(session.Started);
            }
            Assert.True(File.Exists(pairRecord));
        }

        [Fact]
        public void ATaskCancelledWhileQueuedIsNotSent()
        {
            QueuedSession session = new QueuedSession(new Synchronizer());
            ManualResetEvent gate = new ManualResetEvent(false);
            SendTask first = new SendTask(null);
            first.Sending += (sender, e) => gate.WaitOne();
            bool sent = false;
            SendTask cancelled = new SendTask(null);
            cancelled.Sending += (sender, e) => sent = true;
            SendTask last = new SendTask(null);

            first.Start(session);
            cancelled.Start(session);
            last.Start(session);
            cancelled.Cancel();
            gate.Set();

            Assert.True(last.WaitDone(5000));
            Assert.False(sent);
        }

        /// <summary>
        /// A session whose device takes every command and answers it with an empty reply.
        /// </summary>
        private class QueuedSession : SessionBase
        {
            public QueuedSession(Synchronizer worker) : base(worker) { }
            public override bool Connected { get { return true; } }
            public override void Start() { }
            public override void Stop() { }
            protected override byte[] OnSendDataCompleted(byte[] data) { return data; }
            protected override byte[] OnReceiveDataCompleted(byte[] data) { return data; }
            public override bool Send(byte[] buffer) { return true; }
            public override bool Receive(out byte[] buffer) { buffer = Encoding.UTF8.GetBytes("<reply/>"); return true; }
            protected override bool NeedBackConfirm { get { return false; } }
        }
    }
}

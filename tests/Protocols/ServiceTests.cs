using System;
using System.IO;
using System.Threading;
using Xunit;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    public class ServiceTests : IClassFixture<StandInDevice>
    {
        private const string AppId = "com.apple.mobilesafari";

        private readonly StandInDevice standIn;

        public ServiceTests(StandInDevice standIn)
        {
            this.standIn = standIn;
        }

        private AMDevice Device
        {
            get { return ((IOSDevice)standIn.Device).BaseDevice; }
        }

        private static NSDictionary IconRequest()
        {
            NSDictionary request = new NSDictionary();
            request["command"] = "getIconPNGData";
            request["bundleId"] = AppId;
            return request;
        }

        /// <summary>
        /// Asks for the icon through the service's stream, framing by hand: a 4-byte big-endian
        /// length, then the plist; the answer comes back the same way.
        /// </summary>
        private static byte[] AskThroughStream(Service service)
        {
            byte[] request = PListHelper.ToPlist(IconRequest());
            byte[] length = BitConverter.GetBytes(request.Length);
            Array.Reverse(length);
            service.Stream.Write(length, 0, 4);
            service.Stream.Write(request, 0, request.Length);
            byte[] header = ReadExactly(service.Stream, 4);
            byte[] answer = ReadExactly(service.Stream, (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3]);
            return PListHelper.PropFromPlist(answer).ContentDict.TryGetValue<byte[]>("pngData", null);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(buffer, read, count - read);
                Assert.True(n > 0, "the service closed the connection");
            }
            return buffer;
        }

        [Fact]
        public void AStartedServiceAnswersAPlistMessageAlsoAfterARestart()
        {
            byte[] icon = File.ReadAllBytes(Path.Combine(standIn.Folder, "icons", AppId + ".png"));
            using (Service service = new Service(Device, "com.apple.springboardservices"))
            {
                Assert.True(service.Start());
                Assert.True(service.SendBinaryPacket(IconRequest()));
                NSPropertyList answer;
                Assert.True(service.ReceiveBinaryPacket(out answer));
                Assert.Equal(icon, answer.ContentDict.TryGetValue<byte[]>("pngData", null));

                Assert.Equal(icon, AskThroughStream(service));

                // A restarted service talks over its new connection, its stream too.
                service.Stop();
                Assert.True(service.Start());
                Assert.Equal(icon, AskThroughStream(service));
            }
        }

        [Fact]
        public void AServiceTheDeviceDoesNotOfferIsRefused()
        {
            using (Service service = new Service(Device, "com.apple.none"))
            {
                Assert.Throws<ServiceStartException>(() => service.Start());
                Assert.Equal(unchecked((int)0xE8000022), service.ErrorCode);
                Assert.False(service.Started);
            }
        }

        [Fact]
        public void WaitingForTheCommitWaitsForACommitStartedWhileTheFirstRan()
        {
            ManualResetEvent firstIn = new ManualResetEvent(false), secondIn = new ManualResetEvent(false);
            ManualResetEvent releaseFirst = new ManualResetEvent(false), releaseSecond = new ManualResetEvent(false);
            int round = 0;
            Transaction transaction = new Transaction();
            transaction.Commiting += (t, s) => Interlocked.Increment(ref round) == 1
                ? firstIn.Set() && releaseFirst.WaitOne(5000)
                : secondIn.Set() && releaseSecond.WaitOne(5000);

            transaction.AddTask(new AsyncTask((t, s) => true));
            IAsyncTask first = transaction.Commit(null, null);
            Assert.True(firstIn.WaitOne(5000));
            transaction.AddTask(new AsyncTask((t, s) => true));
            IAsyncTask second = transaction.Commit(null, null);
            Assert.True(secondIn.WaitOne(5000));

            // The first commit ends while the second is still writing.
            releaseFirst.Set();
            Assert.True(first.WaitDone());
            Assert.Same(second, transaction.WaitCommitTaskDone(null, null));
            releaseSecond.Set();
            Assert.True(second.WaitDone());
        }
    }
}

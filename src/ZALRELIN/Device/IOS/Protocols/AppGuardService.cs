using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Talks to the helper app on the phone over a usbmux connection to the port it listens on.
    /// Each message is a binary plist dictionary framed by its length (32-bit big-endian); each
    /// request names itself under "Request" and the app answers with a dictionary carrying the
    /// same "Request" and its result under "ErrorCode" (an AppGuardErrorCode value).
    /// </summary>
    public class AppGuardService : IDisposable
    {
        /// <summary>
        /// Port of the helper app on the phone.
        /// </summary>
        public const int GuardPort = 27015;

        /// <summary>
        /// Milliseconds a request waits for its answer when the caller names no time.
        /// </summary>
        public const int DefaultTimeout = 10000;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        private const short POLLIN = 1;
        private const int EINTR = 4;

        [DllImport("libc", EntryPoint = "poll", SetLastError = true)]
        private static extern int poll([In, Out] PollFd[] fds, UIntPtr nfds, int timeout);

        private readonly string udid;
        private readonly object syncObject = new object();
        private Socket socket;
        private int fd;
        private QueryType queryType = QueryType.Normal;

        /// <summary>
        /// udid: the device (AMDevice.Id) whose helper app this talks to.
        /// </summary>
        public AppGuardService(string udid)
        {
            this.udid = udid;
        }

        ~AppGuardService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }

        /// <summary>
        /// True while a connection to the helper app is open.
        /// </summary>
        public bool IsConnected
        {
            get { return socket != null; }
        }

        /// <summary>
        /// Asks whether the app may read the photo library (PhotoDenied, SystemPhotoDenied, ...);
        /// anything but Successed when the app does not answer.
        /// </summary>
        public AppGuardErrorCode QueryAccessPhoto()
        {
            return Query("AccessPhoto");
        }

        /// <summary>
        /// Asks whether the app is ready to take a list of applications.
        /// </summary>
        public AppGuardErrorCode QueryAddApplications()
        {
            return Query("AddApplications");
        }

        /// <summary>
        /// (Re)opens the connection and announces what the session is for; the connection stays
        /// open for requests only when the app accepts (Successed), and is closed otherwise.
        /// </summary>
        public AppGuardErrorCode Connect(QueryType type)
        {
            lock (syncObject)
            {
                Close();
                queryType = type;
                if (!Open())
                {
                    return AppGuardErrorCode.Unknown;
                }

                NSDictionary request = new NSDictionary();
                request.Add("Request", "Connect");
                request.Add("QueryType", (int)type);
                NSDictionary reply;
                AppGuardErrorCode code = Exchange(request, "Connect", out reply, DefaultTimeout);
                if (code != AppGuardErrorCode.Successed)
                {
                    Close();
                }
                return code;
            }
        }

        /// <summary>
        /// Successed at once while connected; otherwise connects again for the purpose of the
        /// last Connect.
        /// </summary>
        public AppGuardErrorCode AutoConnect()
        {
            if (IsConnected)
            {
                return AppGuardErrorCode.Successed;
            }
            return Connect(queryType);
        }

        public AppGuardErrorCode Request(NSDictionary request, string name, out NSDictionary reply)
        {
            return Request(request, name, out reply, DefaultTimeout);
        }

        /// <summary>
        /// Sends the request on the open connection and waits up to millisecondsTimeout for the
        /// answer (0 or less: DefaultTimeout). No connection, a null request or no answer in time
        /// gives Fail (the connection is then closed).
        /// </summary>
        public AppGuardErrorCode Request(NSDictionary request, string name, out NSDictionary reply, int millisecondsTimeout)
        {
            reply = null;
            if (millisecondsTimeout <= 0)
            {
                millisecondsTimeout = DefaultTimeout;
            }
            if (request == null)
            {
                return AppGuardErrorCode.Fail;
            }

            lock (syncObject)
            {
                if (socket == null)
                {
                    return AppGuardErrorCode.Fail;
                }
                return Exchange(request, name, out reply, millisecondsTimeout);
            }
        }

        /// <summary>
        /// Asks the app to stop the work in progress; the connection stays open.
        /// </summary>
        public void Stop()
        {
            lock (syncObject)
            {
                if (socket != null)
                {
                    NSDictionary request = new NSDictionary();
                    request.Add("Request", "Stop");
                    Send(request);
                }
            }
        }

        public void Close()
        {
            lock (syncObject)
            {
                if (socket != null)
                {
                    socket.Dispose();
                    socket = null;
                    fd = 0;
                }
            }
        }

        /// <summary>
        /// A query on a connection of its own, closed again after the answer.
        /// </summary>
        private AppGuardErrorCode Query(string what)
        {
            lock (syncObject)
            {
                bool wasOpen = socket != null;
                if (!wasOpen && !Open())
                {
                    return AppGuardErrorCode.Unknown;
                }

                NSDictionary request = new NSDictionary();
                request.Add("Request", "Query");
                request.Add("Query", what);
                NSDictionary reply;
                AppGuardErrorCode code = Exchange(request, "Query", out reply, DefaultTimeout);
                if (!wasOpen)
                {
                    Close();
                }
                return code;
            }
        }

        private bool Open()
        {
            AMDevice device = DeviceListener.GetDevice(udid);
            if (device == null || device.Handle == IntPtr.Zero || !device.IsArrived)
            {
                return false;
            }

            int connectionId = AppleMobileDevice.AMDeviceGetConnectionID(device.Handle);
            int port = (ushort)IPAddress.HostToNetworkOrder((short)GuardPort);
            IntPtr handle;
            int ret = AppleMobileDevice.USBMuxConnectByPort(connectionId, port, out handle);
            if (ret != 0 || handle.ToInt64() <= 0)
            {
                Loger.WriteLine(string.Format("AppGuardService: no connection to port {0} of {1}, Error Code = {2}", GuardPort, udid, ret), LogLevel.Debug);
                return false;
            }

            socket = new Socket(handle);
            fd = handle.ToInt32();
            return true;
        }

        private AppGuardErrorCode Exchange(NSDictionary request, string name, out NSDictionary reply, int millisecondsTimeout)
        {
            reply = null;
            if (!Send(request))
            {
                Close();
                return AppGuardErrorCode.Fail;
            }

            if (!Receive(out reply, millisecondsTimeout) || reply == null)
            {
                Loger.WriteLine(string.Format("AppGuardService: no answer to {0}", name), LogLevel.Error);
                Close();
                return AppGuardErrorCode.Fail;
            }

            string answered = reply.TryGetString("Request");
            if (answered != null && !string.Equals(answered, name, StringComparison.OrdinalIgnoreCase))
            {
                Loger.WriteLine(string.Format("AppGuardService: {0} answered for {1}", answered, name), LogLevel.Error);
                return AppGuardErrorCode.Unknown;
            }

            int code = reply.TryGetValue("ErrorCode", (int)AppGuardErrorCode.Unknown);
            return Enum.IsDefined(typeof(AppGuardErrorCode), code) ? (AppGuardErrorCode)code : AppGuardErrorCode.Unknown;
        }

        private bool Send(NSDictionary request)
        {
            try
            {
                byte[] data = PListHelper.ToPlist(request);
                return socket.Send((uint)data.Length) && socket.FixSizeSend(data);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("AppGuardService: send failed", ex);
                return false;
            }
        }

        private bool Receive(out NSDictionary reply, int millisecondsTimeout)
        {
            reply = null;
            PollFd[] fds = new PollFd[] { new PollFd { fd = fd, events = POLLIN } };
            // A signal (a child process ending, the runtime's own) breaks the wait off with EINTR:
            // it is waited for again, for the time left.
            DateTime end = DateTime.UtcNow.AddMilliseconds(millisecondsTimeout);
            int ready;
            while ((ready = poll(fds, (UIntPtr)1, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds))) < 0
                && Marshal.GetLastWin32Error() == EINTR)
            {
            }
            if (ready <= 0)
            {
                return false;
            }

            uint length;
            byte[] data;
            if (!socket.Receive(out length) || length == 0 || !socket.FixSizeReceive(out data, (int)length))
            {
                return false;
            }

            using (MemoryStream stream = new MemoryStream(data))
            {
                reply = NSDictionary.FromStream(stream);
            }
            return true;
        }
    }
}

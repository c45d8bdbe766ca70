/*
 * Wraps one named lockdown service on an AMDevice and exchanges length-prefixed packets with it.
 * Start runs only on an arrived, non-disposing device. It opens a temporary Session, starts the
 * service through a native call that stores a connection handle, throws ServiceStartException on a
 * nonzero code, and then calls OnStarted. The Socket is built lazily from that handle and the
 * Stream lazily on the Socket, so both need a successful start first. Stop calls OnStoped and
 * clears the socket, stream and handle, so a later Start begins fresh.
 */
using System;

using System.IO;
using System.Security.Cryptography;

using ZALRELIN.Common;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Interop;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class Service : IDisposable
    {
        #region #Constructors(2)

        /// <summary>
        /// Only stores the arguments. No native call happens until Start.
        /// </summary>
        public Service(AMDevice device, string name)
        {
            this.name = name;
            this.device = device;
        }

        ~Service()
        {
            // The finalizer passes false, so Stop runs only from an explicit Dispose.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region #Dispose

        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
        }

        #endregion

        #region #Start/Stop

        /// <summary>
        /// The secure flag picks the secure start call. A given arguments plist is converted to a
        /// CFPropertyList that lives only for that call, and the session parameter is not read.
        /// </summary>
        protected virtual bool Start(Session session, NSPropertyList arguments)
        {
            if (!started)
            {
                if (!device.IsDisposing)
                {
                    IntPtr devicePtr = device == null ? IntPtr.Zero : device.Handle;
                    if (secure)
                    {
                        if (arguments != null)
                        {
                            using (CFPropertyList list = new CFPropertyList(arguments))
                            {
                                errorCode = AppleMobileDevice.AMDeviceSecureStartService(device.Handle, name, list.typeRef, out handle);
                            }
                        }
                        else
                        {
                            errorCode = AppleMobileDevice.AMDeviceSecureStartService(device.Handle, name, IntPtr.Zero, out handle);
                        }
                    }
                    else
                    {
                        errorCode = AppleMobileDevice.AMDeviceStartService(device.Handle, name, out handle, IntPtr.Zero);
                    }


                    // errorCode keeps the raw native result for ErrorCode. Any nonzero value is
                    // logged in hex and thrown, so false is returned only when the device is
                    // disposing.
                    started = (errorCode == 0);
                    if (!started)
                    {
                        string msg = string.Format("Could not start Service '{0}', Error Code = 0x{1:x8}", name, errorCode);

                        Loger.WriteLine(msg, LogLevel.Error);
                        throw new ServiceStartException(
                            string.Format("Could not start Service '{0}', Error Code = {1}", name, errorCode)
                            , name);
                    }

                }
            }
            return started;
        }

        /// <summary>
        /// Always uses the secure start with no arguments and does not read the session parameter.
        /// A nonzero code throws ServiceStartException carrying the service name, so false comes
        /// back only for a disposing device.
        /// </summary>
        public virtual bool Start(Session session)
        {
            if (!started)
            {
                if (!device.IsDisposing)
                {
                    errorCode = AppleMobileDevice.AMDeviceSecureStartService(device.Handle, name, IntPtr.Zero, out handle);


                    started = (errorCode == 0);
                    if (!started)
                    {
                        throw new ServiceStartException(
                            string.Format("Could not start Service '{0}', Error Code = {1}", name, errorCode)
                            , name);
                    }

                }
            }
            return started;
        }

        protected virtual void OnStarted()
        {
        }

        protected virtual void OnStoped()
        {
        }

        private bool StartIt()
        {
            // The session only brackets the start call. It is disposed right after, whether
            // Start(session) returned or threw, and an exception propagates out of Start().
            using (Session session = device.NewSession)
            {
                Start(session);
            }

            // OnStarted runs only after a successful start, when the handle the Socket is built
            // from is set.
            if (started)
            {
                OnStarted();
            }

            return started;
        }

        public bool Start()
        {
            if (!started)
            {
                // An already started service returns true without restarting. An unarrived or
                // disposing device returns false without any attempt.
                if (device.IsArrived)
                {
                    if (!device.IsDisposing)
                    {
                        StartIt();
                    }
                }
            }
            return started;
        }

        /// <summary>
        /// OnStoped runs only when the service was started. The socket is disposed and cleared, and
        /// so is the stream on it, so the next Socket or Stream access builds a new one from the
        /// handle then current.
        /// </summary>
        public virtual void Stop()
        {
            if (started)
            {
                OnStoped();
            }

            if (socket != null)
            {
                socket.Dispose();
                socket = null;
            }
            stream = null;

            // Clearing handle and started lets the next Start obtain a new connection.
            handle = IntPtr.Zero;
            started = false;
        }

        #endregion

        #region #Base API

        #region SendBinaryPacket
        /// <summary>
        /// Serializes through PListHelper.ToPlist, while the SendPacket overloads below use the
        /// object's own Save. Both paths then send the bytes as one length-prefixed packet.
        /// </summary>
        public bool SendBinaryPacket(NSArray array)
        {
            if (writelog)
            {
                if (Loger.Contain(LogLevel.Info))
                {
                    Loger.Write(string.Format("{0} Send Packet:", name), LogLevel.Info);
                    Loger.Write(array.ToString(), LogLevel.Info);
                }
            }

            byte[] data = PListHelper.ToPlist(array);
            return SendPacket(data);
        }

        public bool SendBinaryPacket(NSDictionary dict)
        {
            if (writelog)
            {
                if (Loger.Contain(LogLevel.Info))
                {
                    Loger.Write(string.Format("{0} Send Packet:", name), LogLevel.Info);
                    Loger.Write(dict.ToString(), LogLevel.Info);
                }
            }


            byte[] data = PListHelper.ToPlist(dict);

            return SendPacket(data);
        }

        public bool SendBinaryPacket(NSPropertyList dict)
        {
            if (writelog)
            {
                if (Loger.Contain(LogLevel.Info))
                {
                    Loger.Write(string.Format("{0} Send Packet:", name), LogLevel.Info);
                    Loger.Write(dict.ToString(), LogLevel.Info);
                }
            }

            byte[] data = PListHelper.ToPlist(dict);
            return SendPacket(data);
        }

        /// <summary>
        /// Same as SendBinaryPacket(NSPropertyList), but it goes through SendPacketV2. The length
        /// is written with SendV2, and failures throw instead of returning false.
        /// </summary>
        public bool SendBinaryPacketV2(NSPropertyList dict)
        {
            if (writelog)
            {
                if (Loger.Contain(LogLevel.Info))
                {
                    Loger.Write(string.Format("{0} Send Packet:", name), LogLevel.Info);
                    Loger.Write(dict.ToString(), LogLevel.Info);
                }
            }

            byte[] data = PListHelper.ToPlist(dict);
            return SendPacketV2(data);
        }

        /// <summary>
        /// The values are wrapped in one NSArray, so SendBinaryPacket(1, "a") sends a two-element
        /// array.
        /// </summary>
        public bool SendBinaryPacket(params object[] values)
        {
            NSArray array = new NSArray(values);
            return SendBinaryPacket(array);
        }

        #endregion

        #region SendPacket
        public bool SendPacket(NSArray array)
        {
            if (writelog)
            {
                if (Loger.Contain(LogLevel.Info))
                {
                    Loger.Write(string.Format("{0} Send Packet:", name), LogLevel.Info);
                    Loger.Write(array.ToString(), LogLevel.Info);
                }
            }

            // The plist is saved to memory first because the length prefix must be known before
            // any payload byte is sent.
            using (MemoryStream stream = new MemoryStream())
            {
                array.Save(stream);
                return SendPacket(stream.ToArray());
            }
        }

        public bool SendPacket(NSDictionary dict)
        {
            if (writelog)
            {
                if (Loger.Contain(LogLevel.Info))
                {
                    Loger.Write(string.Format("{0} Send Packet:", name), LogLevel.Info);
                    Loger.Write(dict.ToString(), LogLevel.Info);
                }
            }


            using (MemoryStream stream = new MemoryStream())
            {
                dict.Save(stream);
                return SendPacket(stream.ToArray());
            }
        }

        public bool SendPacket(NSPropertyList proplist)
        {
            if (writelog)
            {
                if (Loger.Contain(LogLevel.Info))
                {
                    Loger.Write(string.Format("{0} Send Packet:", name), LogLevel.Info);
                    Loger.Write(proplist.ToString(), LogLevel.Info);
                }
            }

            using (MemoryStream stream = new MemoryStream())
            {
                proplist.Save(stream);
                return SendPacket(stream.ToArray());
            }
        }

        /// <summary>
        /// Sends the payload length as a uint and then the whole buffer. The &amp;&amp; skips the
        /// payload when the length write fails. Any exception, including one from a null buffer, is
        /// logged and turned into false.
        /// </summary>
        public bool SendPacket(byte[] buffer)
        {
            try
            {
                UInt32 dwWritten = (UInt32)buffer.Length;

                return Send(dwWritten) && Send(buffer);
            }
            catch (Exception exp)
            {
                Loger.WriteLine(string.Format("Service {0} SendPacket Error {1}", name, exp), LogLevel.Error);
            }

            return false;
        }

        public bool SendPacketV2(byte[] buffer)
        {
            return SendPacket(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Unlike SendPacket(byte[]), errors are logged and rethrown as MobileIOException. Only
        /// count bytes from offset are sent: with offset 4 and count 10, the length 10 goes out,
        /// then buffer[4] through buffer[13].
        /// </summary>
        public bool SendPacket(byte[] buffer, int offset, int count)
        {
            try
            {
                UInt32 dwWritten = (UInt32)count;

                return SendV2(dwWritten) && Send(buffer, offset, count);
            }
            catch (Exception exp)
            {
                string errorString = string.Format("Service {0} SendPacket Error {1}", name, exp);
                Loger.WriteLine(errorString, LogLevel.Error);
                throw new MobileIOException(errorString, exp);
            }
        }

        public bool Send(uint value)
        {
            return Socket.Send(value);
        }

        public bool SendV2(uint value)
        {
            return Socket.SendV2(value);
        }

        public bool Receive(out uint value)
        {
            return Socket.Receive(out value);
        }

        private bool Send(byte[] buffer)
        {
            return Socket.FixSizeSend(buffer);
        }

        private bool Send(byte[] buffer, int offset, int count)
        {
            return Socket.FixSizeSend(buffer, offset, count);
        }

        private bool Receive(byte[] buffer)
        {
            return Socket.Receive(buffer, 0, buffer.Length) == buffer.Length;
        }

        private bool Receive(out byte[] buffer, int count)
        {
            return Socket.FixSizeReceive(out buffer, count);
        }

        public int Receive(byte[] buffer, int offset, int count)
        {
            return Socket.Receive(buffer, offset, count);
        }

        public bool ReceivePacket()
        {
            byte[] buffer;
            return ReceivePacket(out buffer);
        }

        /// <summary>
        /// Reads the uint length and then exactly that many bytes. A failed length read or a zero
        /// length gives an empty buffer and false, so an empty packet counts as a failure.
        /// </summary>
        public bool ReceivePacket(out byte[] buffer)
        {
            uint dwReceived;
            if (Receive(out dwReceived))
            {
                if (dwReceived > 0)
                {
                    return Receive(out buffer, (int)dwReceived);
                }
            }

            buffer = new byte[0];
            return false;
        }

        /// <summary>
        /// Reads at most count bytes of the next packet and reports in remainder how many of its
        /// bytes are still unread. For example, with a length of 100 and a count of 64, 64 bytes
        /// are asked for; if all arrive, remainder is 36 and those bytes stay on the socket ahead
        /// of the next length prefix. A zero-length packet returns 0. A failed length read, or a
        /// read that returns nothing, gives -1.
        /// </summary>
        public int ReceivePacket(byte[] buffer, int offset, int count, out int remainder)
        {
            remainder = 0;
            uint dwReceived;
            if (Receive(out dwReceived))
            {
                int nRead = 0;
                if (dwReceived > 0)
                {
                    nRead = Socket.FixSizeReceive(buffer, offset, (int)Math.Min(dwReceived, count));
                    if (nRead > 0)
                    {
                        remainder = (int)(dwReceived - nRead);
                    }
                    else
                    {
                        return -1;
                    }
                }

                return nRead;
            }

            return -1;
        }

        /// <summary>
        /// Parses with NSPropertyList.FromStream, while ReceiveBinaryPacket parses through
        /// PListHelper, mirroring the two send paths. Parse errors are not caught here.
        /// </summary>
        public bool ReceivePacket(out NSPropertyList props)
        {
            byte[] buffer;
            if (ReceivePacket(out buffer))
            {
                using (MemoryStream stream = new MemoryStream(buffer))
                {
                    props = NSPropertyList.FromStream(stream);
                }

                if (writelog)
                {
                    if (Loger.Contain(LogLevel.Info))
                    {
                        Loger.Write(string.Format("{0} ReceivePacket:", name), LogLevel.Info);
                        Loger.Write(props.ToString(), LogLevel.Info);
                    }
                }

                return true;
            }

            props = null;
            return false;
        }

        public bool ReceivePacket(out NSDictionary dict)
        {
            byte[] buffer;
            if (ReceivePacket(out buffer))
            {
                using (MemoryStream stream = new MemoryStream(buffer))
                {
                    dict = NSDictionary.FromStream(stream);
                }

                if (writelog)
                {
                    if (Loger.Contain(LogLevel.Info))
                    {
                        Loger.Write(string.Format("{0} ReceivePacket:", name), LogLevel.Info);
                        Loger.Write(dict.ToString(), LogLevel.Info);
                    }
                }

                return true;
            }

            dict = null;
            return false;
        }

        public bool ReceiveBinaryPacket(out NSPropertyList props)
        {
            byte[] buffer;
            if (ReceivePacket(out buffer))
            {
                props = PListHelper.PropFromPlist(buffer);

                if (writelog)
                {
                    if (Loger.Contain(LogLevel.Info))
                    {
                        Loger.Write(string.Format("{0} ReceivePacket:", name), LogLevel.Info);
                        Loger.Write(props.ToString(), LogLevel.Info);
                    }
                }

                return true;
            }

            props = null;
            return false;
        }

        #endregion

        #endregion

        #region Properties

        public AMDevice Device
        {
            get { return device; }
        }

        public string Name
        {
            get { return name; }
        }

        internal IntPtr Handle
        {
            get { return handle; }
        }

        public Socket Socket
        {
            get
            {
                if (socket == null)
                {
                    // The socket comes from the connection handle that Start stored. Reading it
                    // before a successful start, or after Stop cleared the handle, passes
                    // IntPtr.Zero to the native call.
                    IntPtr ptr = AppleMobileDevice.AMDServiceConnectionGetSocket(handle);
                    socket = new Socket(ptr);
                }
                return socket;
            }
        }

        public ServiceStream Stream
        {
            get
            {
                if (stream == null)
                {
                    // The stream is built on the cached Socket, and Stop drops both together.
                    stream = new ServiceStream(Socket, FileAccess.ReadWrite);
                }
                return stream;
            }
        }

        public bool Started
        {
            get { return started; }
            // Subclasses can mark the service started or stopped without going through Start.
            protected set { started = value; }
        }

        public bool WriteLog
        {
            get { return writelog; }
            set { writelog = value; }
        }

        public int ErrorCode
        {
            get { return errorCode; }
        }

        #endregion

        #region #Fields

        /// <summary>
        /// Readonly, so a Service always works against the device it was built with.
        /// </summary>
        protected readonly AMDevice device;
        private string name;

        private bool started;
        private bool writelog;
        /// <summary>
        /// Holds the last native start result. Stop leaves it unchanged.
        /// </summary>
        private int errorCode;

        private bool secure;
        private IntPtr handle;
        private Socket socket;
        private ServiceStream stream;

        #endregion
    }


}

using System;
using System.ComponentModel.Design;
using System.Threading;

using ZALRELIN.Common;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The connection to one iPhone attached by USB, wrapping the AMDevice the device listener
    /// registered for it. It owns the IOSDevice made on it: connecting to ConnectionCompleted
    /// raises FinalConnection, on which the IOSDevice loads its information; losing the device
    /// raises Losted (the IOSDevice marks its data changed and stays for the next arrival); only
    /// DoDisConnect ends the connection and disposes the IOSDevice. It is also the service
    /// container the device's chat-app managers are registered in.
    /// </summary>
    internal class IOSUSBConnection : IUSBDeviceConnection, IServiceContainer, IDeviceConnectionEventsPreventing,
        IDeviceConnectionRebootPreventing, IDisposable
    {
        /// <summary>
        /// Milliseconds WaitReady waits for its state before it fails.
        /// </summary>
        public const int WaitReadyTimeout = 30000;

        /// <summary>
        /// Milliseconds between two looks at the device while waiting or reconnecting.
        /// </summary>
        private const int PollInterval = 500;

        /// <summary>
        /// Milliseconds AutoConnect waits before it tries again on a locked or not yet trusted
        /// device.
        /// </summary>
        private const int RetryInterval = 3000;

        /// <summary>
        /// The bundle id of the helper app on the phone (CustomContentTypes.iOSGuard).
        /// </summary>
        private const string GuardAppId = "com.syromex.mobilegoforios";

        private readonly AMDevice baseDevice;
        private readonly DeviceConnectionMode mode;
        private readonly USBDeviceBaseInfo deviceInfo;
        private readonly ServiceContainer services = new ServiceContainer();
        private readonly object syncObject = new object();
        private readonly object connectLock = new object();
        private IOSDevice device;

        private bool isReady;
        private bool reportedReady;
        private DeviceConnectionStatus status;
        private bool disposed;

        private int preventCount;
        private PreventingEvents preventingEvents;
        private bool heldLost;
        private bool heldArrived;

        /// <summary>
        /// Makes the connection for an arrived device and the IOSDevice on it; nothing is sent to
        /// the device until BeginConnect.
        /// </summary>
        public IOSUSBConnection(AMDevice baseDevice, DeviceConnectionMode mode)
        {
            if (baseDevice == null)
                throw new ArgumentNullException("baseDevice");
            this.baseDevice = baseDevice;
            this.mode = mode;
            this.deviceInfo = new USBDeviceBaseInfo(baseDevice.DisplayName, "Apple Inc.", baseDevice.Model,
                MobilePlatformID.Apple, baseDevice.UDID, new USBDeviceNode(null));
            baseDevice.Arrived += OnBaseDeviceArrived;
            this.device = new IOSDevice(this);
        }

        #region Events

        /// <summary>
        /// The device went away (unplugged, rebooting) while connected or waiting.
        /// </summary>
        public event EventHandler Losted;

        /// <summary>
        /// The connection was ended by DoDisConnect.
        /// </summary>
        public event EventHandler DisConnected;

        /// <summary>
        /// The last step of every BeginConnect: handlers do their part for the requested
        /// DeviceConnectionEventArgs.ToStatus inside its task and report the outcome in Status.
        /// A connect to ConnectionCompleted succeeds only when a handler reports Connected.
        /// </summary>
        public event EventHandler<DeviceConnectionEventArgs> FinalConnection;

        /// <summary>
        /// IsReady changed: the device is connected and its information loaded, or it was lost or
        /// disconnected. Held back (and raised at EndPreventEvents) while ConnectStatusChanged
        /// events are prevented.
        /// </summary>
        internal event EventHandler ConnectStatusChanged;

        #endregion

        #region Properties

        /// <summary>
        /// The MobileDevice device this connection talks to.
        /// </summary>
        public AMDevice BaseDevice
        {
            get { return baseDevice; }
        }

        /// <summary>
        /// The device made on this connection (disposed, and null, after DoDisConnect).
        /// </summary>
        public IOSDevice Device
        {
            get { return device; }
        }

        /// <summary>
        /// What the bus tells of the device (name, model, UDID as PSN).
        /// </summary>
        public USBDeviceBaseInfo DeviceInfo
        {
            get { return deviceInfo; }
        }

        DeviceBaseInfo IDeviceConnection.DeviceInfo
        {
            get { return deviceInfo; }
        }

        public DeviceConnectionMode Mode
        {
            get { return mode; }
        }

        /// <summary>
        /// The device is present and connected.
        /// </summary>
        public bool IsOnline
        {
            get { return baseDevice.IsArrived && baseDevice.Connected; }
        }

        /// <summary>
        /// A connect to ConnectionCompleted succeeded and the device has not gone away since.
        /// </summary>
        public bool IsReady
        {
            get { return isReady && baseDevice.IsArrived; }
        }

        /// <summary>
        /// How the last connect to ConnectionCompleted ended (0 before the first).
        /// </summary>
        public DeviceConnectionStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// While connection events are held back, the task that holds them makes the device
        /// reboot and reports that itself, so a task rebooting the device shows no reboot step of
        /// its own.
        /// </summary>
        public bool IsPreventingReboot
        {
            get { return IsPreventingConnectEvents; }
        }

        /// <summary>
        /// ConnectStatusChanged events (and Losted) are being held back by BeginPreventEvents.
        /// </summary>
        internal bool IsPreventingConnectEvents
        {
            get
            {
                lock (syncObject)
                {
                    return (preventingEvents & PreventingEvents.ConnectStatusChanged) != 0;
                }
            }
        }

        #endregion

        #region Connect

        /// <summary>
        /// Starts a task that takes the connection to <paramref name="toStatus"/>: the device is
        /// connected (UsbPortDeviceConnected); a lockdown session must start, pairing first when
        /// needed (InActivated); then FinalConnection is raised, and for ConnectionCompleted the
        /// task succeeds only if a handler reports Connected. With ConnectionOptions.MutexLock it
        /// waits for, and holds, the connection's lock. hwnd (a window for prompts) is not used.
        /// </summary>
        public IAsyncTask BeginConnect(DeviceConnectionToStatus toStatus, IntPtr hwnd, ConnectionOptions options,
            SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask<DeviceConnectionToStatus, ConnectionOptions>("Connect",
                ConnectWorker, toStatus, options, completed, userState);
            task.Start();
            return task;
        }

        private bool ConnectWorker(AsyncTask task, DeviceConnectionToStatus toStatus, ConnectionOptions options)
        {
            bool locked = (options & ConnectionOptions.MutexLock) != 0;
            if (locked)
            {
                Monitor.Enter(connectLock);
            }
            bool connected;
            try
            {
                connected = Connect(task, toStatus);
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(connectLock);
                }
            }
            // Raised outside the lock, so a handler may start another connect.
            RaiseConnectStatusChanged();
            return connected;
        }

        private bool Connect(AsyncTask task, DeviceConnectionToStatus toStatus)
        {
            if (disposed || !baseDevice.IsArrived)
            {
                task.ErrorText = "Device not arrived";
                return false;
            }
            task.OnStepChanging("Connect", TaskStep.OpenDevice);
            if (!baseDevice.Connect())
            {
                task.ErrorText = "Device connect failed";
                return false;
            }

            // ConnectionCompleted opens its session in the FinalConnection handler, which tells a
            // locked device from an untrusted one; InActivated checks the session here.
            if (toStatus == DeviceConnectionToStatus.InActivated)
            {
                LockdownErrorCode code = baseDevice.StartSession();
                baseDevice.StopSession();
                if (code != LockdownErrorCode.Success)
                {
                    task.ErrorCode = (int)code;
                    task.ErrorText = "Lockdown session failed: " + code;
                    return false;
                }
            }

            DeviceConnectionEventArgs e = new DeviceConnectionEventArgs(toStatus, task);
            EventHandler<DeviceConnectionEventArgs> handler = FinalConnection;
            if (handler != null)
            {
                handler(this, e);
            }
            if (toStatus != DeviceConnectionToStatus.ConnectionCompleted)
            {
                return !task.IsCancelled;
            }

            status = e.Status;
            bool connected = e.Status == DeviceConnectionStatus.Connected && !task.IsCancelled;
            lock (syncObject)
            {
                isReady = connected;
            }
            if (!connected)
            {
                task.ErrorCode = (int)e.Status;
                task.ErrorText = "Device not connected: " + e.Status;
            }
            return connected;
        }

        /// <summary>
        /// Starts a task that connects to ConnectionCompleted and, while the device stays and is
        /// locked or does not yet trust this computer, tries again every few seconds until the
        /// user unlocks or trusts it, the device goes away or the connection ends.
        /// </summary>
        internal IAsyncTask AutoConnect()
        {
            AsyncTask task = AsyncTask.NewTask("AutoConnect", AutoConnectWorker, null, null);
            task.Start();
            return task;
        }

        private bool AutoConnectWorker(AsyncTask task)
        {
            while (task.CanContinue && !disposed && baseDevice.IsArrived)
            {
                bool connected;
                lock (connectLock)
                {
                    if (IsReady)
                    {
                        return true;
                    }
                    connected = Connect(task, DeviceConnectionToStatus.ConnectionCompleted);
                }
                RaiseConnectStatusChanged();
                if (connected)
                {
                    return true;
                }
                if (status != DeviceConnectionStatus.DeviceLocked && status != DeviceConnectionStatus.PairingProhibited)
                {
                    Loger.WriteLine(string.Format("Connect {0} failed: {1}", baseDevice.UDID, task.ErrorText), LogLevel.Error);
                    return false;
                }
                task.Sleep(RetryInterval);
            }
            return false;
        }

        /// <summary>
        /// Starts a task that waits until the device has reached <paramref name="state"/>, looking
        /// every half second, for at most WaitReadyTimeout. With ConnectionOptions.MutexLock it
        /// holds the connection's lock while it waits. hwnd is not used.
        /// </summary>
        public IAsyncTask WaitReady(WaitReadyState state, IntPtr hwnd, ConnectionOptions options,
            SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask<WaitReadyState, ConnectionOptions>("WaitReady",
                WaitReadyWorker, state, options, completed, userState);
            task.Start();
            return task;
        }

        private bool WaitReadyWorker(AsyncTask task, WaitReadyState state, ConnectionOptions options)
        {
            bool locked = (options & ConnectionOptions.MutexLock) != 0;
            if (locked)
            {
                Monitor.Enter(connectLock);
            }
            try
            {
                DateTime end = DateTime.Now.AddMilliseconds(WaitReadyTimeout);
                while (task.CanContinue)
                {
                    if (IsStateReached(state))
                    {
                        return true;
                    }
                    if (DateTime.Now >= end)
                    {
                        task.ErrorText = "Timeout waiting for " + state;
                        return false;
                    }
                    task.Sleep(PollInterval);
                }
                return false;
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(connectLock);
                }
            }
        }

        private bool IsStateReached(WaitReadyState state)
        {
            switch (state)
            {
                case WaitReadyState.WaitDisconnect:
                    return !baseDevice.IsArrived;
                case WaitReadyState.WaitLockdownReconnect:
                    if (!baseDevice.IsArrived)
                        return false;
                    using (Session session = baseDevice.NewSession)
                    {
                        return session.Started;
                    }
                case WaitReadyState.Activated:
                    if (!baseDevice.IsArrived)
                        return false;
                    using (Session session = baseDevice.NewSession)
                    {
                        if (!session.Started)
                            return false;
                        string activation = session.GetValue(string.Empty, "ActivationState") as string;
                        return activation != null && activation != "Unactivated";
                    }
                case WaitReadyState.MediaReady:
                    if (!baseDevice.IsArrived)
                        return false;
                    try
                    {
                        return baseDevice.FileService.Started;
                    }
                    catch (ServiceStartException)
                    {
                        return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Ends the connection: the device is disconnected, DisConnected raised and the IOSDevice
        /// disposed. The connection is not used again.
        /// </summary>
        public void DoDisConnect()
        {
            lock (syncObject)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                isReady = false;
            }
            baseDevice.Arrived -= OnBaseDeviceArrived;
            baseDevice.DisConnect();

            EventHandler handler = DisConnected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            RaiseConnectStatusChanged();
            IOSDevice d;
            lock (syncObject)
            {
                d = device;
                device = null;
            }
            if (d != null)
            {
                d.Dispose();
            }
        }

        public void Dispose()
        {
            DoDisConnect();
        }

        /// <summary>
        /// The AMDevice arrived again or went away. A loss marks the connection not ready and
        /// raises Losted; both are held back while connection events are prevented.
        /// </summary>
        private void OnBaseDeviceArrived(object sender, DeviceArriveEventArgs e)
        {
            bool held;
            lock (syncObject)
            {
                if (disposed)
                {
                    return;
                }
                held = (preventingEvents & PreventingEvents.ConnectStatusChanged) != 0;
                if (!e.IsArrived)
                {
                    isReady = false;
                    if (held)
                    {
                        heldLost = true;
                    }
                }
                else if (held)
                {
                    heldArrived = true;
                }
            }
            if (!e.IsArrived && !held)
            {
                OnLosted();
                RaiseConnectStatusChanged();
            }
        }

        private void OnLosted()
        {
            EventHandler handler = Losted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises ConnectStatusChanged when IsReady differs from what was last reported, unless
        /// the event is being held back.
        /// </summary>
        private void RaiseConnectStatusChanged()
        {
            lock (syncObject)
            {
                if ((preventingEvents & PreventingEvents.ConnectStatusChanged) != 0)
                {
                    return;
                }
                bool ready = isReady && !disposed;
                if (ready == reportedReady)
                {
                    return;
                }
                reportedReady = ready;
            }
            EventHandler handler = ConnectStatusChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Preventing events

        /// <summary>
        /// Holds back the given events (nested calls add up) until the matching EndPreventEvents,
        /// e.g. while a task makes the device reboot.
        /// </summary>
        public void BeginPreventEvents(PreventingEvents events)
        {
            lock (syncObject)
            {
                preventCount++;
                preventingEvents |= events;
            }
        }

        /// <summary>
        /// Ends one BeginPreventEvents. When the last one ends and raiseEvents is set, what was held
        /// back happens now: a loss raises Losted, a device that came back but is not ready is
        /// connected again, and a change of IsReady is reported.
        /// </summary>
        public void EndPreventEvents(bool raiseEvents)
        {
            bool lost;
            bool arrived;
            lock (syncObject)
            {
                if (preventCount == 0)
                {
                    return;
                }
                preventCount--;
                if (preventCount > 0)
                {
                    return;
                }
                preventingEvents = PreventingEvents.None;
                lost = heldLost;
                arrived = heldArrived;
                heldLost = false;
                heldArrived = false;
            }
            if (!raiseEvents || disposed)
            {
                return;
            }
            if (lost)
            {
                OnLosted();
            }
            if ((lost || arrived) && baseDevice.IsArrived && !IsReady)
            {
                AutoConnect();
            }
            else
            {
                RaiseConnectStatusChanged();
            }
        }

        #endregion

        #region Apps

        /// <summary>
        /// Whether the app for <paramref name="contentType"/> (CustomContentTypes.iOSGuard: the
        /// helper app) is installed, asked of the installation proxy; version gets its version
        /// when it is.
        /// </summary>
        public bool IsAppInstalled(CustomContentTypes contentType, ref string version)
        {
            string appId = contentType == CustomContentTypes.iOSGuard ? GuardAppId : null;
            if (appId == null || !baseDevice.IsArrived)
            {
                return false;
            }
            try
            {
                using (InstallationProxyService service = new InstallationProxyService(baseDevice))
                {
                    NSDictionary reply;
                    if (!service.Start() || !service.LookupApp(appId) || !service.ReceivePacket(out reply))
                    {
                        return false;
                    }
                    NSDictionary app = reply.TryGetDict("LookupResult/" + appId, null);
                    if (app == null)
                    {
                        return false;
                    }
                    version = app.TryGetString("CFBundleShortVersionString") ?? app.TryGetString("CFBundleVersion") ?? string.Empty;
                    return true;
                }
            }
            catch (ServiceStartException e)
            {
                Loger.WriteLine("Lookup app " + appId + " failed:", e);
                return false;
            }
        }

        #endregion

        #region IServiceContainer

        public object GetService(Type serviceType)
        {
            return services.GetService(serviceType);
        }

        public void AddService(Type serviceType, object serviceInstance)
        {
            services.AddService(serviceType, serviceInstance);
        }

        public void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            services.AddService(serviceType, serviceInstance, promote);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            services.AddService(serviceType, callback);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            services.AddService(serviceType, callback, promote);
        }

        public void RemoveService(Type serviceType)
        {
            services.RemoveService(serviceType);
        }

        public void RemoveService(Type serviceType, bool promote)
        {
            services.RemoveService(serviceType, promote);
        }

        #endregion
    }
}

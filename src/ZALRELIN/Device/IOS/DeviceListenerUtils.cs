using System;
using System.Collections.Generic;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 此类作用是Monitor Device State by iPhone
    /// use this class replace AMDevicNotificationSubscribe
    /// </summary>
    public static class DeviceListenerUtils
    {
        private static readonly Dictionary<string, IOSUSBConnection> connections = new Dictionary<string, IOSUSBConnection>();
        private static readonly object syncObject = new object();

        /// <summary>
        /// Each device that arrives from now on gets a connection, which pairs, starts a session
        /// and loads the device's information; DeviceConnect then hands out the device.
        /// </summary>
        static DeviceListenerUtils()
        {
            DeviceListener.DeviceChanged += OnDeviceChanged;
        }

        /// <summary>
        /// A device is connected and its information loaded (Connection), or it went away or its
        /// connection ended (Disconnect). Raised on a background thread.
        /// </summary>
        public static event DeviceConnectEventHandler DeviceConnect;

        /// <summary>
        /// The mode of the connections made from now on. DeviceConnectionMode.Global marks them
        /// as the app's own connection, whose devices are reported to the collector; none is set
        /// by default.
        /// </summary>
        public static DeviceConnectionMode ConnectionMode { get; set; }

        /// <summary>
        /// Device monitoring starts here instead of through the notification subscription API.
        /// </summary>
        public static bool Start()
        {
            return Protocols.DeviceListener.Start();
        }

        /// <summary>
        /// Stops monitoring and ends every connection (their devices are disposed, and a
        /// Disconnect is raised for each that was connected).
        /// </summary>
        public static void Stop()
        {
            Protocols.DeviceListener.Stop();
            IOSUSBConnection[] list;
            lock (syncObject)
            {
                list = new IOSUSBConnection[connections.Count];
                connections.Values.CopyTo(list, 0);
                connections.Clear();
            }
            foreach (IOSUSBConnection connection in list)
            {
                connection.DoDisConnect();
            }
        }

        /// <summary>
        /// The devices connected now.
        /// </summary>
        public static IMobileDevice[] Devices
        {
            get
            {
                List<IMobileDevice> devices = new List<IMobileDevice>();
                lock (syncObject)
                {
                    foreach (IOSUSBConnection connection in connections.Values)
                    {
                        IOSDevice device = connection.Device;
                        if (connection.IsReady && device != null)
                        {
                            devices.Add(device);
                        }
                    }
                }
                return devices.ToArray();
            }
        }

        /// <summary>
        /// An arriving device gets its connection (the one it had, when it comes back) and is
        /// connected unless a task holds the connection's events back (it reconnects itself).
        /// A leaving one is handled by its connection (Losted).
        /// </summary>
        private static void OnDeviceChanged(object sender, DeviceArriveEventArgs e)
        {
            if (!e.IsArrived)
            {
                return;
            }
            AMDevice baseDevice = e.Device;
            IOSUSBConnection connection;
            lock (syncObject)
            {
                string key = baseDevice.UDID.ToLowerInvariant();
                if (!connections.TryGetValue(key, out connection))
                {
                    try
                    {
                        connection = new IOSUSBConnection(baseDevice, ConnectionMode);
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("Create connection of " + baseDevice.UDID + " failed:", ex);
                        return;
                    }
                    connection.ConnectStatusChanged += OnConnectStatusChanged;
                    connections.Add(key, connection);
                }
            }
            if (!connection.IsPreventingConnectEvents)
            {
                connection.AutoConnect();
            }
        }

        private static void OnConnectStatusChanged(object sender, EventArgs e)
        {
            IOSUSBConnection connection = (IOSUSBConnection)sender;
            IOSDevice device = connection.Device;
            DeviceConnectEventHandler handler = DeviceConnect;
            if (handler != null && device != null)
            {
                DeviceConnectAction action = connection.IsReady ? DeviceConnectAction.Connection : DeviceConnectAction.Disconnect;
                handler(connection, new DeviceConnectEventArgs(action, device));
            }
        }
    }
}

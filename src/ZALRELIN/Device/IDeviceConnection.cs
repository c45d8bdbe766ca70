using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The connection to a device, which can wait for the device and connect to it again.
    /// </summary>
    public interface IDeviceConnection
    {
        /// <summary>
        /// What the bus reports about the connected device.
        /// </summary>
        DeviceBaseInfo DeviceInfo { get; }

        bool IsOnline { get; }

        /// <summary>
        /// Waits until the device has reached the given state.
        /// </summary>
        IAsyncTask WaitReady(WaitReadyState state, IntPtr hwnd, ConnectionOptions options, SyncCompletedHandler completed, object userState);

        /// <summary>
        /// Connects to the device until the given status is reached.
        /// </summary>
        IAsyncTask BeginConnect(DeviceConnectionToStatus toStatus, IntPtr hwnd, ConnectionOptions options, SyncCompletedHandler completed, object userState);

        /// <summary>
        /// Holds back the given connection events until EndPreventEvents.
        /// </summary>
        void BeginPreventEvents(PreventingEvents events);

        /// <summary>
        /// Ends holding back the events started by BeginPreventEvents.
        /// </summary>
        void EndPreventEvents(bool raiseEvents);
    }
}

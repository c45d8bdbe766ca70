using System;
using System.Diagnostics;

using ZALRELIN.Device.IOS.Interop;

namespace ZALRELIN.Device.IOS.Protocols
{
    internal static partial class DeviceListener
    {
        /// <summary>
        /// Raised on the notification thread when a device arrives or leaves
        /// (DeviceArriveEventArgs.IsArrived tells which).
        /// </summary>
        internal static event DeviceArriveEventHandler DeviceChanged
        {
            add { DeviceArrived += value; }
            remove { DeviceArrived -= value; }
        }

        /// <summary>
        /// The MobileDevice notification callback. An arriving device is registered (or the known
        /// one for its udid takes the new handle) and marked arrived; a leaving one is marked
        /// unarrived and stays registered, so its next arrival reuses it. Either way the waits for
        /// that udid are completed and DeviceArrived is raised. An ended subscription fails every
        /// wait. Nothing is thrown back into native code.
        /// </summary>
        private static unsafe void DeviceNotification(ref AppleMobileDevice.AMDeviceNotificationCallbackInfo callbackInfo)
        {
            try
            {
                IntPtr deviceHandle = (IntPtr)callbackInfo.dev_ptr;
                switch (callbackInfo.msg)
                {
                    case AppleMobileDevice.NotificationMessage.Connected:
                        {
                            string udid = GetUDID(deviceHandle);
                            if (string.IsNullOrEmpty(udid))
                            {
                                return;
                            }
                            AMDevice device = CheckAddDevice(udid, true);
                            device.SetArrived(deviceHandle);
                            OnDeviceArrived(new DeviceArriveEventArgs(device));
                            NotificationHandles(true, udid.ToLower(), device);
                        }
                        break;
                    case AppleMobileDevice.NotificationMessage.Disconnected:
                    case AppleMobileDevice.NotificationMessage.unKnowDisconnected:
                        {
                            if (!isDisconnectMsg)
                            {
                                return;
                            }
                            string udid = GetUDID(deviceHandle);
                            if (string.IsNullOrEmpty(udid))
                            {
                                return;
                            }
                            AMDevice device = CheckAddDevice(udid, false);
                            if (device != null)
                            {
                                device.SetUnArrived();
                                OnDeviceArrived(new DeviceArriveEventArgs(device));
                                NotificationHandles(false, udid.ToLower(), device);
                            }
                        }
                        break;
                    case AppleMobileDevice.NotificationMessage.UnSubscribed:
                        lock (syncObject)
                        {
                            listening = false;
                        }
                        NotificationAllHandles();
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Device Notification Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// The device identifier (UDID) of a native device handle; null when there is none.
        /// </summary>
        private static string GetUDID(IntPtr deviceHandle)
        {
            if (deviceHandle == IntPtr.Zero)
            {
                return null;
            }
            using (CFString identifier = new CFString(AppleMobileDevice.AMDeviceCopyDeviceIdentifier(deviceHandle)))
            {
                return identifier.ToString();
            }
        }
    }
}

/*
 * Tracks iOS devices by UDID and lets callers wait for a device to connect. One native
 * notification subscription is opened lazily by Start, which GetDevice and AddWait call, and it is
 * closed by Stop. The devices table and the waitEvents list are shared static state guarded by
 * syncObject. A wait completes at once when its device is already known and arrived. Otherwise it
 * sits in waitEvents until RemoveDevice or NotificationAllHandles completes it, and a disconnect
 * completes it as failed.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Diagnostics;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Interop;

#endregion

namespace ZALRELIN.Device.IOS.Protocols
{
    internal static partial class DeviceListener
    {
        #region #Fields

        private static IntPtr notificationPtr;
        private static bool listening;
        /// <summary>
        /// The callback delegate is held in a static readonly field, so it stays reachable for as
        /// long as native code may call it through the subscription.
        /// </summary>
        private static readonly AppleMobileDevice.DeviceNotificationCallback notification = DeviceNotification;

        private static readonly List<WaitEvent> waitEvents = new List<WaitEvent>();
        /// <summary>
        /// Keys are udid.ToLower(), so "ABC" and "abc" share one entry.
        /// </summary>
        private static readonly Dictionary<string, AMDevice> devices = new Dictionary<string, AMDevice>();
        private static readonly object syncObject = new object();

        private static bool isDisconnectMsg = true;

        #endregion

        #region Methods

        #region #Start/Stop

        public static bool Start()
        {
            lock (syncObject)
            {
                if (!listening)
                {
                    try
                    {
                        // listening becomes true only when the native subscribe returns true. An
                        // exception leaves it unchanged and is only traced.
                        listening = AppleMobileDevice.AMDeviceNotificationSubscribe(notification, 0, 0, 0, out notificationPtr);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Start Listen Error: " + ex.ToString());
                    }
                }
            }
            return listening;
        }

        public static bool StartNoException()
        {
            
            lock (syncObject)
            {
                if (!listening)
                {
                    try
                    {
                        listening = AppleMobileDevice.AMDeviceNotificationSubscribe(notification, 0, 0, 0, out notificationPtr);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Start Listen Error: " + ex.ToString());
                        return false;
                    }
                }
            }
            // Unlike Start, this returns true even when the native subscribe returned false. Only
            // an exception gives false.
            return true;
        }

        public static bool Stop()
        {
            lock (syncObject)
            {
                if (notificationPtr != IntPtr.Zero)
                {
                    // listening drops before unsubscribing, so a later Start subscribes again
                    // whatever the native result is.
                    listening = false;

                    IntPtr value = notificationPtr;
                    notificationPtr = IntPtr.Zero; // maybe AMDeviceNotificationUnsubscribe will release it, so must be set IntPtr.Zero before
                    // Returns true only when the native unsubscribe returns 0. With no active
                    // subscription the method returns false.
                    return (AppleMobileDevice.AMDeviceNotificationUnsubscribe(value) == 0);
                }
            }
            return false;
        }

        #endregion

        #region #Device

        public static AMDevice GetDevice(string udid)
        {
            // The Start result is ignored, so the device is still returned when subscribing fails.
            if (!listening)
            {
                Start();
            }

            AMDevice device = CheckAddDevice(udid, true);
            return device;
        }

        /// <summary>
        /// With addit false, an unknown UDID yields null. With addit true, a new AMDevice with a
        /// zero handle is stored and returned.
        /// </summary>
        private static AMDevice CheckAddDevice(string udid, bool addit)
        {
            lock (syncObject)
            {
                AMDevice device;
                string key = udid.ToLower();
                if (!devices.TryGetValue(key, out device))
                {
                    if (addit)
                    {
                        device = new AMDevice(udid, IntPtr.Zero);
                        devices.Add(key, device);                        // Intialized Phone
                    }
                }

                return device;
            }
        }

        public static bool RemoveDevice(string udid)
        {
            lock (syncObject)
            {
                AMDevice device = null;
                string key = udid.ToLower();
                if (devices.TryGetValue(key, out device))
                {
                    // The device is marked unarrived before it leaves the table. Every wait on
                    // that UDID then completes as failed. This happens while syncObject is still
                    // held, which Monitor allows because the nested locks are taken on the same
                    // thread.
                    device.SetUnArrived();
                    bool b = devices.Remove(key);

                    NotificationHandles(false, key, device);
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region #Event

        public static IAsyncTask2 AddWait(string udid, SyncCompletedHandler completed, object userState)
        {
            if (!listening)
            {
                Start();
            }

            // The WaitEvent constructor checks the device and then registers itself. Holding the
            // lock across construction keeps other code that takes syncObject, such as
            // RemoveDevice, from running between those two steps.
            lock(syncObject)
            {
                WaitEvent waitEvent = new WaitEvent(udid, completed, userState);
                return waitEvent;
            }
        }

        #endregion
        #region #Inner Event

        private static event DeviceArriveEventHandler DeviceArrived;
        private static void OnDeviceArrived(DeviceArriveEventArgs e)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null handler.
            DeviceArriveEventHandler handler = DeviceArrived;
            if (handler != null)
            {
                handler(e.Device, e);
            }
        }

        #endregion

        #region #Notification

        private static void NotificationAllHandles()
        {
            lock(syncObject)
            {
                // The loop runs over a copy because FireCompleted removes each wait from
                // waitEvents, and changing a List during foreach would throw.
                foreach (WaitEvent waitEvent in waitEvents.ToArray())
                {
                    waitEvent.FireCompleted(false, null);
                }

                foreach (KeyValuePair<string, AMDevice> pair in devices)
                {
                    pair.Value.SetUnArrived();
                }
            }
        }

        private static void NotificationHandles(bool isConnected, string udid, AMDevice device)
        {
            WaitEvent[] events;
            lock(syncObject)
            {
                // Only the snapshot is taken under the lock. The waits fire outside it, and each
                // one removes itself through FireCompleted.
                events = waitEvents.ToArray();
            }

            foreach (WaitEvent waitEvent in events)
            {
                // The comparison ignores case, so a wait registered with "ABC" matches the
                // lower-cased key "abc" that RemoveDevice passes.
                if (string.Equals(waitEvent.UDID, udid, StringComparison.InvariantCultureIgnoreCase))
                    waitEvent.FireCompleted(isConnected, device);
            }
        }

        private static void AddWaitHandler(WaitEvent waitEvent)
        {
            lock (syncObject)
            {
                waitEvents.Add(waitEvent);
            }
        }

        private static void RemoveWaitHandler(WaitEvent waitEvent)
        {
            lock (syncObject)
            {
                bool b = waitEvents.Remove(waitEvent);
            }
        }

        #endregion

        #endregion

        #region Properties

        public static bool Listening
        {
            get { return listening; }
        }

        #endregion

        #region [Class WaitEvent]

        private class WaitEvent : BaseAsyncTask
        {
            private string udid;
            private AMDevice device;
            public WaitEvent(string udid, SyncCompletedHandler completed, object userState)
                :base(completed, userState)
            {
                this.udid = udid;
                // A wait succeeds unless a disconnect (or the end of the subscription) ends it.
                base.IsSuccess = true;
                // addit is false here, so a wait for an unknown UDID registers without creating a
                // device entry.
                this.device = DeviceListener.CheckAddDevice(udid,false);
                if(this.device!=null) 
                {
                    // An arrived device completes the wait during construction, so the caller gets
                    // an already completed task and nothing is added to waitEvents.
                    if( device.IsArrived ) 
                    {
                        base.IsSuccess = true;
                        base.Complete();
                    }
                    else 
                    {
                        DeviceListener.AddWaitHandler(this);
                    }
                
                }
                else 
                {
                    DeviceListener.AddWaitHandler(this);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Unregistering on Dispose stops a disposed, unfinished wait from being fired
                    // later.
                    DeviceListener.RemoveWaitHandler(this);
                }
                base.Dispose(disposing);
            }

            public string UDID
            {
                get { return udid; }
            }

            internal void FireCompleted(bool isConnected, AMDevice device)
            {
                DeviceListener.RemoveWaitHandler(this);
                this.device = device;

                // A disconnect always ends the wait as failed, a connect as succeeded.
                base.IsSuccess = base.IsSuccess && isConnected;
                base.Complete();
            }

            public override object Result
            {
                get { return device; }
            }
        }

        #endregion
    }

    internal class DeviceArriveEventArgs : EventArgs
    {
        private AMDevice device;
        public DeviceArriveEventArgs(AMDevice device)
        {
            this.device = device;
        }

        public AMDevice Device
        {
            get { return device; }
        }

        public bool IsArrived
        {
            // Reads the device state on each call, not the state at the time the args were made.
            get { return device.IsArrived; }
        }
    }
}

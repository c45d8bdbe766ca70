/*
 * Opens a lockdown session on an AMDevice for the life of the object and offers value reads,
 * writes and service starts within it. The constructor calls device.BeginSession and then tries to
 * start the native session. If that fails on an arrived, non-disposing device, it disconnects,
 * reconnects, pairs and retries up to two times. Dispose stops the native session if it started
 * and calls device.EndSession once to match BeginSession. StartService refuses to run unless the
 * session started.
 */
using System;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class Session : IDisposable
    {
        #region #Constructor

        /// <summary>
        /// A failed start does not throw, so callers check Started before use.
        /// </summary>
        public Session(AMDevice device)
        {
            this.device = device;
            StartIt();
        }

        ~Session()
        {
            Dispose(false);
        }

        #endregion

        #region #Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs from both Dispose and the finalizer. Stop resets its flags, so a second call does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Stop();
        }

        #endregion

        #region #Start/Stop

        private void Stop()
        {
            if (started)
            {
                StopInternal();
                started = false;
            }

            // needExitSync is cleared before EndSession, so EndSession is called at most once for
            // the BeginSession in StartIt, even when the native session never started.
            if (needExitSync)
            {
                needExitSync = false;
                device.EndSession();
            }
        }

        private void StartIt()
        {
            device.BeginSession();
            // Set right after BeginSession so that Stop ends the device session even when the
            // native start below fails.
            needExitSync = true;

            started = StartInternal(); // open session, may be is not paired
            if (!started)
            {
                if (device.IsArrived)
                {
                    if (!device.IsDisposing)
                    {
                        // Makes at most two attempts. Each one first drops the current connection,
                        // and a failed Connect moves on to the next attempt. Success is decided by
                        // StartInternal alone, whatever Pair returns.
                        for (int i = 0; i < 2; ++i)
                        {
							device.DisConnectInternal();
							if( device.Connect() )
							{
								bool left = device.Pair();
								started = StartInternal();
								if (started)
								{
									break;	
								}
							}
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Succeeds only on a connected device with a nonzero handle and a native result of 0.
        /// Otherwise it returns false without a native call.
        /// </summary>
        private bool StartInternal()
        {
            if (device.Connected)
            {
                IntPtr devicePtr = device.Handle;
                if ( devicePtr != IntPtr.Zero)
                {
                    return AppleMobileDevice.AMDeviceStartSession(devicePtr) == 0;
                }
            }
            return false;
        }

        /// <summary>
        /// The native result is not used. On a disconnected device or a zero handle nothing is
        /// sent.
        /// </summary>
        private void StopInternal()
        {
            if (device.Connected)
            {
                IntPtr devicePtr = device.Handle;
                if ( devicePtr != IntPtr.Zero)
                {
                    int ret = AppleMobileDevice.AMDeviceStopSession(devicePtr);                    
                }
            }
        }

        #endregion

        #region #Domain API

        #region #Copy/Get/Set

        internal NSPropertyList GetValues(string domain)
        {
            return GetValues(domain, string.Empty);
        }

        internal NSPropertyList GetValues(string domain, string key)
        {
            return AppleMobileDevice.AMDeviceCopyDicValue(device.Handle, domain, key);
        }

        internal NSDictionary GetDictValue(string domain)
        {
            return GetDictValue(domain, string.Empty);
        }

        /// <summary>
        /// Returns only the dictionary content, or null when the native copy returned nothing.
        /// </summary>
        internal NSDictionary GetDictValue(string domain, string key)
        {
            NSPropertyList plist = AppleMobileDevice.AMDeviceCopyDicValue(device.Handle, domain, key);
            if (plist != null)
            {
                return plist.ContentDict;
            }

            return null;
        }

        internal object GetValue(string domain, string key)
        {
            NSPropertyList plist = AppleMobileDevice.AMDeviceCopyDicValue(device.Handle, domain, key);
            if (plist != null)
            {
                return plist.ContentObject;
            }

            return null;
        }

        /// <summary>
        /// Each overload reports success only when the native set returns 0. The string, dictionary
        /// and array overloads return false for a null value without calling the device, while the
        /// number and boolean overloads always call it.
        /// </summary>
        internal bool SetValue(string domain, string key, string value)
        {
            if (value != null)
            {
                return AppleMobileDevice.AMDeviceSetValue(device.Handle, domain, key, new CFString(value)) == 0;
            }

            return false;
        }

        internal bool SetValue(string domain, string key, int value)
        {
            return AppleMobileDevice.AMDeviceSetValue(device.Handle, domain, key, new CFNumber(value)) == 0;
        }

        internal bool SetValue(string domain, string key, double value)
        {
            return AppleMobileDevice.AMDeviceSetValue(device.Handle, domain, key, new CFNumber(value)) == 0;
        }

        internal bool SetValue(string domain, string key, bool value)
        {
            return AppleMobileDevice.AMDeviceSetValue(device.Handle, domain, key, new CFBoolean(value)) == 0;
        }

        internal bool SetValue(string domain, string key, NSDictionary value)
        {
            if (value != null)
            {
                return AppleMobileDevice.AMDeviceSetValue(device.Handle, domain, key, new CFPropertyList(value)) == 0;
            }

            return false;
        }

        internal bool SetValue(string domain, string key, NSArray value)
        {
            if (value != null)
            {
                return AppleMobileDevice.AMDeviceSetValue(device.Handle, domain, key, new CFPropertyList(value)) == 0;
            }

            return false;
        }

        #endregion

        #endregion

        #region #Service

        /// <summary>
        /// Starts a lockdown service in this session and hands back its connected socket (null
        /// when the start failed). With secure set the start goes through the secure call and the
        /// socket is taken from the service connection; otherwise the start returns the socket.
        /// </summary>
        internal LockdownErrorCode StartService(string name, bool secure, out AppleSocket socket)
        {
            socket = null;
            IntPtr devicePtr = device.Handle;
            // SessionInvalid comes back without a native call when the session did not start or
            // the device has no handle. Otherwise the raw native code is cast to
            // LockdownErrorCode, so 0 means success.
            if (!started || devicePtr == IntPtr.Zero)
            {
                return LockdownErrorCode.SessionInvalid;
            }

            int ret;
            IntPtr socketHandle = IntPtr.Zero;
            if (secure)
            {
                IntPtr connection;
                ret = AppleMobileDevice.AMDeviceSecureStartService(devicePtr, name, IntPtr.Zero, out connection);
                if (ret == 0)
                {
                    socketHandle = AppleMobileDevice.AMDServiceConnectionGetSocket(connection);
                }
            }
            else
            {
                ret = AppleMobileDevice.AMDeviceStartService(devicePtr, name, out socketHandle, IntPtr.Zero);
            }

            // A socket is wrapped only on success, so socket stays null for every error code.
            if (ret == 0)
            {
                socket = new AppleSocket(socketHandle);
            }
            return (LockdownErrorCode)ret;
        }

        #endregion

        #region Properties

        public bool Started
        {
            get { return started; }
        }

        #endregion

        #region #Fields

        private AMDevice device;
        private bool started;
        private bool needExitSync;

        #endregion
    }
}

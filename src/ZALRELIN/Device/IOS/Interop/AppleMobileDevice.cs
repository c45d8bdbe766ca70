/*
 * Declares the macOS MobileDevice private framework to managed code as one static class of
 * P/Invoke entry points, with a few managed wrappers around them. The static constructor runs
 * TryInit, which records the framework path and sets a shared load flag. The two
 * notification-subscription wrappers check that flag, retry TryInit when it is false and only then
 * call native code. The imports fall into layers: device calls on an IntPtr device, service-start
 * calls that hand out a handle or connection, and AFC calls that take that connection and work on
 * paths, directories and file references. Device values cross the boundary as Core Foundation
 * handles, which the CopyValue and SetValue wrappers wrap in the project's CF types and dispose;
 * the iTunes version comes from a helper dylib, with the application's version.plist as a
 * fallback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ZALRELIN.Serialization;
using System.Diagnostics;
using System.Xml;
using System.IO;

namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// All members are static. The static constructor below runs TryInit once before any member is
    /// first touched, so dllLoadSuccess is already set when a wrapper first checks it.
    /// </summary>
    public static class AppleMobileDevice
    {
        #region Fields

        const string itunesRegPath = @"SOFTWARE\Apple Computer, Inc.\iPod\RegisteredApps\4";
        const string itunesCoreDllPath = @"SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared";

        static string appSupportPath = null;
        /// <summary>
        /// Set by GetMobileDeviceDllPathInfo to the directory that holds the MobileDevice binary
        /// and exposed through MobileDevicePath. It is null only until that method runs, which the
        /// static constructor triggers.
        /// </summary>
        static string mobileDevicePath = null;

        /// <summary>
        /// Shared gate for the two subscription wrappers. False means either the framework path was
        /// not resolved yet or a native subscribe call threw; either wrapper then retries TryInit
        /// before calling native code.
        /// </summary>
        static bool dllLoadSuccess = false;

        /// <summary>
        /// Holds the last result of GetiTunesVersion. The iTunesVersion property overwrites it on
        /// every read, so it never serves as a cache.
        /// </summary>
        static System.Version itunesVersion;
        #endregion

        #region Enums

        /// <summary>
        /// The int-returning imports can be cast here to name a result, for example
        /// (ErrorCodes)unchecked((uint)ret). A ret of -402653158 becomes 0xE800001A, which is
        /// PasswordProtectedError. Unknown uses all bits set.
        /// </summary>
        public enum ErrorCodes : uint
        {
            Unknown = 0xffffffff,
            Success = 0,
            UndefinedError = 0xE8000001, /* 3892314113 */
            NoResourcesError = 0xE8000003, /* 3892314115 */
            ReadError = 0xE8000004, /* 3892314116 */
            WriteError = 0xE8000005, /* 3892314117 */
            InvalidArgumentError = 0xE8000007,
            NotConnectedError = 0xE800000B,
            TimeOutError = 0xE800000C,
            InvalidResponseError = 0xE8000013,
            PasswordProtectedError = 0xE800001A, /* 3892314138 */
            InvalidServiceError = 0xE8000022,
            MissingPairRecordError = 0xE8000025,
            SendMessageError = 0xE800002D,
            NeedUnlockError = 0xE8000081,
            SavePairRecordFailedError = 0xE8000068,
            ServiceLimitError = 0xE800005B,
        }

        #endregion
        #region Mac Library

        /// <summary>
        /// Helper library bundled beside the executable in the app bundle's MonoBundle folder. It
        /// returns 0 on success and hands the version back as an ANSI string, which
        /// GetiTunesVersion parses.
        /// </summary>
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetiTunesVersion", ExactSpelling = true)]
        public static extern int GetMaciTunesVersion([MarshalAs(UnmanagedType.LPStr)] out string version);
        #endregion

        #region Private Methods
        /// <summary>
        /// Kept private so that callers go through the AMDeviceNotificationSubscribe wrapper, which
        /// checks dllLoadSuccess first. The native call fills am_device_notification_ptr with the
        /// handle that AMDeviceNotificationUnsubscribe takes.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceNotificationSubscribe")]
        static extern int AMDeviceNotificationSubscribeInternal(DeviceNotificationCallback callback, uint unused1, uint unused2, uint unused3, out IntPtr am_device_notification_ptr);

        /// <summary>
        /// Also private and wrapped below. The four delegates are handed to native code, so the
        /// caller must keep each one referenced for as long as notifications may arrive; otherwise
        /// the garbage collector can reclaim a delegate the native side still calls.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMRestoreRegisterForDeviceNotifications")]
        static extern int AMRestoreRegisterForDeviceNotificationsInternal(AmRestoreDeviceNotificationCallback dfu_connect_callback, AmRestoreDeviceNotificationCallback recovery_connect_callback, AmRestoreDeviceNotificationCallback dfu_disconnect_callback, AmRestoreDeviceNotificationCallback recovery_disconnect_callback, uint unknown0, IntPtr user_info);

        /// <summary>
        /// The DFU-mode getters take the device by ref. Because AmRecoveryDevice holds arrays and a
        /// delegate, the marshaller copies the struct into native memory for the call and back
        /// afterwards, rather than pinning the caller's copy.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDFUModeDeviceGetProductID")]
        static extern ushort AMDFUModeDeviceGetProductID(ref AmRecoveryDevice redev);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDFUModeDeviceGetECID")]
        public static extern ulong AMDFUModeDeviceGetECID(ref AmRecoveryDevice redev);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDFUModeDeviceGetProductionMode")]
        public static extern uint AMDFUModeDeviceGetProductionMode(ref AmRecoveryDevice redev);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDFUModeDeviceGetProductType")]
        public static extern uint AMDFUModeDeviceGetProductType(ref AmRecoveryDevice redev);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDFUModeDeviceGetLocationID")]
        public static extern uint AMDFUModeDeviceGetLocationID(ref AmRecoveryDevice redev);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDFUModeDeviceGetBoardID")]
        public static extern uint AMDFUModeDeviceGetBoardID(ref AmRecoveryDevice redev);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDFUModeDeviceGetChipID")]
        public static extern uint AMDFUModeDeviceGetChipID(ref AmRecoveryDevice redev);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDFUModeDeviceGetTypeID")]
        public static extern uint AMDFUModeDeviceGetTypeID(ref AmRecoveryDevice redev);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDFUModeDeviceCopyBoardConfig")]
        public static extern uint AMDFUModeDeviceCopyBoardConfig(ref AmRecoveryDevice redev);

        /// <summary>
        /// Returns a Core Foundation handle, not a managed string. Under the Core Foundation Copy
        /// rule the caller owns it and must convert and release it.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMRecoveryModeDeviceCopySerialNumber")]
        public static extern IntPtr AMRecoveryModeDeviceCopySerialNumber(ref AmRecoveryDevice rdev);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMRecoveryModeDeviceGetECID")]
        public static extern ulong AMRecoveryModeDeviceGetECID(ref AmRecoveryDevice redev);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceNotificationUnsubscribe")]
        public static extern int AMDeviceNotificationUnsubscribe(IntPtr am_device_notification_ptr);

        /// <summary>
        /// AMDeviceRetain and AMDeviceRelease adjust the native reference count of a device handle,
        /// so each retain needs a matching release.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceRetain")]
        public static extern int AMDeviceRetain(IntPtr handle);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceRelease")]
        public static extern int AMDeviceRelease(IntPtr handle);

        /// <summary>
        /// Like the other int-returning device calls, this returns 0 on success; a nonzero value
        /// can be read through ErrorCodes.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceConnect")]
        public static extern int AMDeviceConnect(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceCopyDeviceIdentifier")]
        public static extern IntPtr AMDeviceCopyDeviceIdentifier(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceDisconnect")]
        public static extern int AMDeviceDisconnect(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceIsValid")]
        public static extern int AMDeviceIsValid(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceIsPaired")]
        public static extern int AMDeviceIsPaired(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDevicePair")]
        public static extern int AMDevicePair(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceUnpair")]
        public static extern int AMDeviceUnpair(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceValidatePairing")]
        public static extern int AMDeviceValidatePairing(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceStartSession")]
        public static extern int AMDeviceStartSession(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceStopSession")]
        public static extern int AMDeviceStopSession(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceGetConnectionID")]
        public static extern int AMDeviceGetConnectionID(IntPtr device);

        /// <summary>
        /// There are two ways to open a service here. StartService returns a raw handle through its
        /// out parameter; SecureStartService returns a service connection, and
        /// AMDServiceConnectionGetSocket exposes that connection's socket.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceStartService")]
        public static extern int AMDeviceStartService(IntPtr device, string service_name, out IntPtr handle, IntPtr unknown);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceSecureStartService")]
        public static extern int AMDeviceSecureStartService(IntPtr device, string service_name, IntPtr unknown, out IntPtr conn);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDServiceConnectionGetSocket")]
        public static extern IntPtr AMDServiceConnectionGetSocket(IntPtr conn);

        /// <summary>
        /// Opens an AFC session over a service handle. The conn it returns is the first argument of
        /// every AFC directory, file-ref and file-info call below, and AFCConnectionClose ends it.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCConnectionOpen")]
        public static extern int AFCConnectionOpen(IntPtr handle, uint io_timeout, out IntPtr conn);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCConnectionIsValid")]
        public static extern bool AFCConnectionIsValid(IntPtr handle);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCConnectionClose")]
        public static extern int AFCConnectionClose(IntPtr handle);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMRestoreModeDeviceReboot")]
        public static extern void AMRestoreModeDeviceReboot(IntPtr handle);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMRecoveryModeDeviceReboot")]
        public static extern void AMRecoveryModeDeviceReboot(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceEnterRecovery")]
        public static extern void AMDeviceEnterRecovery(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCDeviceInfoOpen")]
        public static extern int AFCDeviceInfoOpen(IntPtr conn, ref IntPtr buffer);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMSInitialize")]
        public static extern int AMSInitialize();

        /// <summary>
        /// Both AFCKeyValueRead imports share one entry point. This form lets the marshaller build
        /// managed strings. The IntPtr form further down leaves the native strings alone and is the
        /// one AFCFileInfoOpen uses.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCKeyValueRead")]
        public static extern int AFCKeyValueRead(IntPtr dict, out string key, out string value);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCKeyValueClose")]
        public static extern int AFCKeyValueClose(IntPtr dict);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDObserveNotification")]
        public static extern int AMDObserveNotification(IntPtr device, string notification);

        /// <summary>
        /// The DeviceEventSink delegate receives a string and the userdata pointer given here
        /// unchanged. Keep the delegate instance referenced while listening, since native code
        /// holds only a function pointer to it.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDListenForNotifications")]
        public static extern int AMDListenForNotifications(IntPtr device, DeviceEventSink callback, IntPtr userdata);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDShutdownNotificationProxy")]
        public static extern int AMDShutdownNotificationProxy(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDPostNotification")]
        public static extern int AMDPostNotification(IntPtr device, string notification, string userinfo);

        /// <summary>
        /// Returns a CF handle that the caller owns, following the Copy rule, or zero when there is
        /// no value. AMDeviceCopyDicValue and AMDeviceCopyCFTypeValue hand that ownership to a
        /// managed wrapper.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceCopyValue")]
        public static extern IntPtr AMDeviceCopyValue(IntPtr device, string domain, string key);

        /// <summary>
        /// Private raw form that takes a CF handle. The public overload further down accepts a
        /// CFType and passes its typeRef.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceSetValue")]
        static extern int AMDeviceSetValue(IntPtr device, string domain, string key, IntPtr value);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMSBeginSync")]
        public static extern int AMSBeginSync(uint unknown, IntPtr device, uint unk2, uint unk3);

        /// <summary>
        /// Directory listing uses the dir handle that Open returns: Read is called on it for each
        /// entry, and Close releases it, with the same conn passed to all three.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCDirectoryOpen")]
        public static extern AFCErrorCode AFCDirectoryOpen(IntPtr conn, string path, out IntPtr dir);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCDirectoryRead")]
        public static extern AFCErrorCode AFCDirectoryRead(IntPtr conn, IntPtr dir, out string dirent);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCDirectoryClose")]
        public static extern AFCErrorCode AFCDirectoryClose(IntPtr conn, IntPtr dir);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCRemovePath")]
        public static extern AFCErrorCode AFCRemovePath(IntPtr conn, string path);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCRenamePath")]
        public static extern AFCErrorCode AFCRenamePath(IntPtr conn, string old_path, string new_path);

        /// <summary>
        /// File references are 64-bit handles. The long that AFCFileRefOpen returns is the handle
        /// argument for the lock, read, write, seek, tell, set-size and close calls that follow.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCFileRefOpen")]
        public static extern AFCErrorCode AFCFileRefOpen(IntPtr conn, string path, int mode, int unknown, out long handle);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCFileRefLock")]
        public static extern AFCErrorCode AFCFileRefLock(IntPtr conn, long handle);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCFileRefUnlock")]
        public static extern AFCErrorCode AFCFileRefUnlock(IntPtr conn, long handle);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCKeyValueRead")]
        static extern int AFCKeyValueReadPtr(IntPtr dict, out IntPtr key, out IntPtr value);

        /// <summary>
        /// This overload opens the native info handle through the IntPtr overload below, copies its
        /// key/value pairs into a managed Dictionary and closes the handle.
        /// </summary>
        public static AFCErrorCode AFCFileInfoOpen(IntPtr conn, string path, out Dictionary<string, string> dict)
        {
            // dict stays null on any failure, so callers must check the return code or the null
            // before using it.
            dict = null;
            IntPtr info;
            // Calls the IntPtr overload, which overload resolution picks because info is an out
            // IntPtr.
            AFCErrorCode ret = AFCFileInfoOpen(conn, path, out info);
            // Both a success code and a non-null handle are required. AFCKeyValueClose is reached
            // only inside this branch, so a failed open leaves nothing for this method to close.
            if (ret == AFCErrorCode.NoError && info != IntPtr.Zero)
            {
                dict = new Dictionary<string, string>();
                IntPtr key, value;
                // Reads pairs until the native read returns nonzero or hands back a null key or
                // value. For example, pairs (a, 1) and (b, 2) followed by a null key leave two
                // entries.
                while (AFCKeyValueReadPtr(info, out key, out value) == 0 && key != IntPtr.Zero && value != IntPtr.Zero)
                {
                    // The indexer overwrites, so a repeated key keeps its last value instead of
                    // throwing as Add would.
                    dict[Marshal.PtrToStringAnsi(key)] = Marshal.PtrToStringAnsi(value);
                }
                AFCKeyValueClose(info);
            }
            return ret;
        }

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCFileInfoOpen")]
        public static extern AFCErrorCode AFCFileInfoOpen(IntPtr conn, string path, out IntPtr dict);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCFileRefClose")]
        public static extern AFCErrorCode AFCFileRefClose(IntPtr conn, long handle);

        /// <summary>
        /// len is passed by ref, so the native call can change it. After the call, treat len as the
        /// byte count it reported, and read only that many bytes from buffer.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCFileRefRead")]
        public static extern AFCErrorCode AFCFileRefRead(IntPtr conn, long handle, byte[] buffer, ref int len);

        /// <summary>
        /// Same entry point, taking an IntPtr for buffers the caller has allocated in unmanaged
        /// memory.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCFileRefRead")]
        public static extern AFCErrorCode AFCFileRefRead(IntPtr conn, long handle, IntPtr buffer, ref int len);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCFileRefWrite")]
        public static extern AFCErrorCode AFCFileRefWrite(IntPtr conn, long handle, byte[] buffer, int len);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCFileRefWrite")]
        public static extern AFCErrorCode AFCFileRefWrite(IntPtr conn, long handle, IntPtr buffer, int len);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCFileRefSeek")]
        public static extern AFCErrorCode AFCFileRefSeek(IntPtr conn, long handle, long position, int origin, int unused);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCFileRefTell")]
        public static extern AFCErrorCode AFCFileRefTell(IntPtr conn, long handle, out long position);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCFileRefSetFileSize")]
        public static extern AFCErrorCode AFCFileRefSetFileSize(IntPtr conn, long handle, long size);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCDirectoryCreate")]
        public static extern AFCErrorCode AFCDirectoryCreate(IntPtr conn, string path);

        /// <summary>
        /// Makes linkName a link to target; linkType is the AFC link kind (1 hard, 2 symbolic).
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCLinkPath")]
        public static extern AFCErrorCode AFCLinkPath(IntPtr conn, long linkType, string target, string linkName);

        /// <summary>
        /// Builds the AFC "set modification time" request for a path (a CFString); modTime is in
        /// nanoseconds since 1970. The operation is a CF object, released by the caller.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCOperationCreateSetModTime")]
        public static extern IntPtr AFCOperationCreateSetModTime(IntPtr allocator, IntPtr path, ulong modTime, IntPtr context);

        /// <summary>
        /// Runs an operation, such as one built by AFCOperationCreateSetModTime, on the connection.
        /// The operation's own status is read afterwards through AFCOperationGetResultStatus.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCConnectionProcessOperation")]
        public static extern AFCErrorCode AFCConnectionProcessOperation(IntPtr conn, IntPtr operation, double timeout);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCOperationGetResultStatus")]
        public static extern AFCErrorCode AFCOperationGetResultStatus(IntPtr operation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice", CallingConvention = CallingConvention.Cdecl, EntryPoint = "USBMuxConnectByPort")]
        public static extern int USBMuxConnectByPort(int connectionID, int iPhone_port_network_byte_order, out IntPtr outHandle);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool SetDllDirectory(string lpPathName);

        #endregion
        #region Structures and Enums

        /// <summary>
        /// Mirrors the native identifier block. A 9-byte prefix comes first, then the UDID text of
        /// UDIDLength characters plus a terminating zero byte: 40 + 1 = 41 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct AMDeviceId
        {
            public const int UDIDLength = 40;
            const int UDIDLengthWithZero = 41;
            // This is to enable the LayoutKind.Sequential option in AMDDevice
            // without this it doesn't have the proper layout
            public unsafe fixed byte Unk1[9];
            public unsafe fixed byte UDID[UDIDLengthWithZero];
        }

        /// <summary>
        /// Mirrors the start of the native device record reached through
        /// AMDeviceNotificationCallbackInfo.dev_ptr. Field order and sizes must stay exactly as
        /// they are, because reading device_id or lockdown_conn depends on their offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal unsafe struct AMDDevice
        {
            public unsafe fixed byte Unk1[16];
            // This is actually a CRC of some sort
            public int product_id;
            /// <summary>
            /// Pointer into native memory. The UDID is read as dev_ptr-&gt;device_id-&gt;UDID, up
            /// to UDIDLength bytes, and is valid only while the native device record exists.
            /// </summary>
            public AMDeviceId* device_id;
            public int unknown1;
            public int unknown2;
            public IntPtr lockdown_conn;
            public unsafe fixed byte unknown3[8];
        }

        /// <summary>
        /// Pack = 1 removes padding, so the byte fields at the end sit back to back. The ByValArray
        /// sizes must match the native layout exactly, or every later field shifts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AmRecoveryDevice
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            byte[] unknown0;
            AmRestoreDeviceNotificationCallback callback;
            IntPtr user_info;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            byte[] unknown1;
            uint readwrite_pipe;
            uint read_pipe;
            byte write_ctrl_pipe;
            byte read_unknown_pipe;
            byte write_file_pipe;
            byte write_input_pipe;
        };

        /// <summary>
        /// Payload the native side fills for each device notification. dev_ptr leads to the
        /// AMDDevice record, and msg holds a NotificationMessage value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AMDeviceNotificationCallbackInfo
        {
            internal unsafe AMDDevice* dev_ptr;
            internal NotificationMessage msg;
        }

        /// <summary>
        /// Receives the info block by ref, so the handler reads the native fields directly. Keep
        /// the instance alive for the whole subscription.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeviceNotificationCallback(ref AMDeviceNotificationCallbackInfo callback_info);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AmRestoreDeviceNotificationCallback(ref AmRecoveryDevice device);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeviceEventSink(string str, IntPtr userData);

        #endregion

        #region Enums

        /// <summary>
        /// The values that the msg field of AMDeviceNotificationCallbackInfo is compared against.
        /// </summary>
        internal enum NotificationMessage
        {
            Connected = 1,
            Disconnected = 2,
            UnSubscribed = 3,
            unKnowDisconnected = 4
        }

        

        /// <summary>
        /// NoError and Success are both 0, so either name matches a zero result, and ToString on
        /// zero prints one of them. Unlisted values still round-trip as plain numbers.
        /// </summary>
        public enum AFCErrorCode
        {
            NoError = 0,
            Success = 0,
            InvalidArgument = 7,
            FileNotFound = 8,
            TooManyHandles = 3,
            ReadError = 4,
            WriteError = 5,
            Timeout = 12,
            NotEnoughSpace = 18,
            PasswordProtected = -402653158 //0xE800001A
        }
        #endregion

        #region Structs

        // This is used only for transporting AFC File Information
        // between the native code and .NET.
        internal struct AFCDeviceInfo
        {
            public string Model;
            public long FileSystemTotalBytes;
            public long FileSystemFreeBytes;
            public int FileSystemBlockSize;
        }

        #endregion
        /// <summary>
        /// Runs once, before the first access to any static member, so dllLoadSuccess and
        /// mobileDevicePath are set before any wrapper reads them.
        /// </summary>
        static AppleMobileDevice()
        {
            TryInit();
        }

        /// <summary>
        /// Returns at once when dllLoadSuccess is already true. Because GetMobileDeviceDllPathInfo
        /// returns a fixed non-empty path, the first call sets the flag and prints the success
        /// line. The flag goes back to false only when a native subscribe call throws.
        /// </summary>
        public static void TryInit()
        {
            if (!dllLoadSuccess)
            {
                var msg = GetMobileDeviceDllPathInfo();
                // Success here means only that a path string came back. Whether the framework
                // binary actually loads shows up later, when the first DllImport call into it
                // runs.
                dllLoadSuccess = !string.IsNullOrEmpty(msg);

                if (dllLoadSuccess)
                {
                    Console.WriteLine("Init MobileDevice!");
                }
                else
                {
                    Console.WriteLine("Get MobileDevice Framework failed:{0}!", msg);
                }
            }
        }

        public static string MobileDevicePath
        {
            get
            {
                return mobileDevicePath;
            }
        }

        /// <summary>
        /// Checks for the iTunes executable at its fixed /Applications location only, so an install
        /// anywhere else reports false.
        /// </summary>
        public static bool CheckiTunesInstall()
        {
            return File.Exists("/Applications/iTunes.app/Contents/MacOS/iTunes");
        }

        /// <summary>
        /// 获取iTunes的版本，出错时返回Version(0,0)
        /// </summary>
        /// <returns></returns>
        public static Version GetiTunesVersion()
        {
            try
            {
                string version;
                // If the helper dylib cannot be loaded, this call throws, and the catch below
                // returns 0.0 without trying the plist fallback.
                int ret = GetMaciTunesVersion(out version);

                if (0 == ret)
                {
                    // new Version throws on text it cannot parse, such as an empty string, and
                    // that exception also lands in the catch.
                    return new Version(version);
                }
                else
                {
                    string xmlFile = "/Applications/iTunes.app/Contents/version.plist";

                    XmlDocument doc = new XmlDocument();
                    doc.Load(xmlFile);
                    // The XPath //string[2] matches string elements that are the second string
                    // child of their parent, and SelectSingleNode takes the first match in
                    // document order. That node's text is parsed as the version.
                    XmlNode info = doc.SelectSingleNode("//string[2]");

                    if (info != null)
                    {
                        return new Version(info.InnerText);
                    }

                    // When no node matches, the result is Version 0.0, the same value as the error
                    // path.
                    return new Version();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetiTunesVersion Error: " + ex.Message);
            }

            return new Version();
        }

        /// <summary>
        /// Each read calls GetiTunesVersion again, repeating the native call or reloading the
        /// plist.
        /// </summary>
        public static Version iTunesVersion
        {
            get
            {
                itunesVersion = GetiTunesVersion();

                return itunesVersion;
            }
        }

        public static bool iTunesVersion11_2
        {
            get
            {
                // Version comparison goes component by component, and a missing part counts lower
                // than any present one. So 11.1.5 gives false, 11.2.0 and 12.0 give true, and the
                // 0.0 error result gives false.
                return iTunesVersion >= new Version(11, 2);
            }
        }

        /// <summary>
        /// Returns true only when the native subscribe returns 0. If the flag is still false after
        /// TryInit, it returns false with a zero handle and makes no native call.
        /// </summary>
        public static bool AMDeviceNotificationSubscribe(DeviceNotificationCallback callback, uint unused1, uint unused2, uint unused3, out IntPtr am_device_notification_ptr)
        {
            

            if (!dllLoadSuccess)
            {
                TryInit();
            }

            if (dllLoadSuccess)
            {
                try
                {
                    var result = AMDeviceNotificationSubscribeInternal(callback, unused1, unused2, unused3, out am_device_notification_ptr);
                    return result == 0;
                }
                catch (Exception ex)
                {
                    // Clears the flag so the next subscribe reruns TryInit. After logging, the
                    // bare throw rethrows the original exception with its stack trace intact.
                    dllLoadSuccess = false;
                    ZALRELIN.Common.Loger.Write("Device Subscribe Error", ex);
                    throw;
                }
            }
            else
            {
                am_device_notification_ptr = IntPtr.Zero;
                return false;
            }


        }

        /// <summary>
        /// Uses the same gate as the subscribe wrapper but has no catch. An exception from the
        /// native call propagates unchanged, and dllLoadSuccess keeps its value.
        /// </summary>
        public static bool AMRestoreRegisterForDeviceNotifications(AmRestoreDeviceNotificationCallback dfu_connect_callback, AmRestoreDeviceNotificationCallback recovery_connect_callback, AmRestoreDeviceNotificationCallback dfu_disconnect_callback, AmRestoreDeviceNotificationCallback recovery_disconnect_callback, uint unknown0, IntPtr user_info)
        {
            if (!dllLoadSuccess)
            {
                TryInit();
            }

            if (dllLoadSuccess)
            {
                var result = AMRestoreRegisterForDeviceNotificationsInternal(dfu_connect_callback, recovery_connect_callback, dfu_disconnect_callback, recovery_disconnect_callback, unknown0, user_info);

                return result == 0;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the device has no value for domain and key. Otherwise the CF handle is
        /// wrapped in a CFPropertyList, which the using block disposes after ToDict returns.
        /// </summary>
        public static NSPropertyList AMDeviceCopyDicValue(IntPtr device, string domain, string key)
        {
            IntPtr handle = AMDeviceCopyValue(device, domain, key);

            if (handle == IntPtr.Zero)
            {
                return null;
            }

            using (CFPropertyList property = new CFPropertyList(handle))
            {
                return property.ToDict();
            }
        }

        /// <summary>
        /// Ownership of the copied handle passes to the returned wrapper, which the caller
        /// disposes. Null means there is no value.
        /// </summary>
        public static CFType AMDeviceCopyCFTypeValue(IntPtr device, string domain, string name)
        {
            IntPtr handle = AMDeviceCopyValue(device, domain, name);

            if (handle != IntPtr.Zero)
            {
                // Chooses the wrapper from the runtime CF type ID; any ID not listed here falls
                // through to the CFString wrapper.
                switch (CoreFoundation.CFGetTypeID(handle))
                {
                    case 18: // CFArray
                        return new CFArray(handle);
                    case 21: // CFBoolean
                        return new CFBoolean(handle);
                    case 19: // CFData
                        return new CFData(handle);
                    case 17: // CFDictionary
                        return new CFDictionary(handle);
                    case 22: // CFNumber
                        return new CFNumber(handle);
                    default: // CFString
                        return new CFString(handle);
                }
            }

            return null;
        }

        /// <summary>
        /// The using block disposes value once the native call returns, so a CFType passed here
        /// cannot be reused afterwards. A null value makes value.typeRef throw
        /// NullReferenceException.
        /// </summary>
        public static int AMDeviceSetValue(IntPtr device, string domain, string name, CFType value)
        {
            using (value)
            {
                return AMDeviceSetValue(device, domain, name, value.typeRef);
            }
        }
        
        public static AFCErrorCode AFCFlushData(IntPtr conn, long handle)
        {
            return AFCErrorCode.NoError;
        }

        /// <summary>
        /// Does not probe the disk. It returns the constant framework binary path and, as a side
        /// effect, stores its directory, /System/Library/PrivateFrameworks/MobileDevice.framework,
        /// in mobileDevicePath.
        /// </summary>
        public static string GetMobileDeviceDllPathInfo()
        {
            string cfile = @"/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice";

            mobileDevicePath = Path.GetDirectoryName(cfile); 
            return cfile;
        }
    }
}

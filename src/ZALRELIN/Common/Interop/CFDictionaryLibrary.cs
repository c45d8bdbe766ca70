using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Common.Interop
{
    /// <summary>
    /// Walks a MobileDevice key/value enumeration (the AFC file and device info that
    /// AFCFileInfoOpen and AFCDeviceInfoOpen hand back) one pair at a time.
    /// </summary>
    public static class CFDictionaryLibrary
    {
        private const string MOBILE_DEVICE_DLL_PATH = "/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice";

        [DllImport(MOBILE_DEVICE_DLL_PATH, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCKeyValueRead")]
        private static extern int AFCKeyValueRead(IntPtr dict, out IntPtr key, out IntPtr value);

        [DllImport(MOBILE_DEVICE_DLL_PATH, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AFCKeyValueClose")]
        private static extern int AFCKeyValueClose(IntPtr dict);

        /// <summary>
        /// Reads the next pair. Returns the native status (0 on success); at the end both key and
        /// value are null. The strings are copied, the native ones stay owned by the enumeration.
        /// </summary>
        public static int Next(IntPtr dict, out string key, out string value)
        {
            IntPtr keyPtr;
            IntPtr valuePtr;
            int ret = AFCKeyValueRead(dict, out keyPtr, out valuePtr);
            key = ToString(keyPtr);
            value = ToString(valuePtr);
            return ret;
        }

        /// <summary>
        /// Closes the enumeration and frees what it holds.
        /// </summary>
        public static int EndEnumeration(IntPtr dict)
        {
            return AFCKeyValueClose(dict);
        }

        private static string ToString(IntPtr utf8)
        {
            if (utf8 == IntPtr.Zero)
            {
                return null;
            }
            int length = 0;
            while (Marshal.ReadByte(utf8, length) != 0)
            {
                length++;
            }
            byte[] bytes = new byte[length];
            Marshal.Copy(utf8, bytes, 0, length);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }
    }
}

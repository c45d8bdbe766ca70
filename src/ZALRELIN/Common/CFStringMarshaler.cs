/*
 * Converts managed strings into CoreFoundation string pointers for P/Invoke by passing
 * NUL-terminated UTF-8 bytes to __CFStringMakeConstantString. One shared instance comes from
 * GetInstance, and null or empty strings map to a null pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZALRELIN.Common
{
    public sealed partial class CFStringMarshaler : ICustomMarshaler
    {
        private static CFStringMarshaler _instance;

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__CFStringMakeConstantString")]
        public static extern IntPtr __CFStringMakeConstantString(byte[] s);

        public CFStringMarshaler()
        {

        }

        /// <summary>
        /// Expects a non-null value, because Encoding.GetBytes throws on null. For example, "ab"
        /// gives bytes 61 62, which are copied into a 3-byte array ending in 0.
        /// </summary>
        public static IntPtr StringToCFString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            byte[] stringBytes = new byte[bytes.Length + 1];
            Buffer.BlockCopy(bytes, 0, stringBytes, 0, bytes.Length);
            // The array is freshly zeroed already. This sets the C terminator the native call
            // needs explicitly.
            stringBytes[bytes.Length] = 0;

            return __CFStringMakeConstantString(stringBytes);
        }

        #region ICustomMarshaler 成员

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
            {
                return IntPtr.Zero;
            }

            // Objects that are not strings become null through "as" and fall through to
            // IntPtr.Zero.
            string valueAsManaged = managedObj as string;
            if (!string.IsNullOrEmpty(valueAsManaged))
            {
                return StringToCFString(valueAsManaged);
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            // -1 is the size reported to the runtime, as in the dictionary marshaler.
            return -1;
        }

        #endregion

        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (_instance == null)
            {
                _instance = new CFStringMarshaler();
            }
            return _instance;
        }
    }
}

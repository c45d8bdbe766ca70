using System;

namespace ZALRELIN.Device.IOS.Interop.MobileDevice
{
    /// <summary>
    /// The CoreFoundation calls of the CF wrappers, reached through one shared instance
    /// (API.Instance). Each call goes straight to <see cref="NativeMethods"/>.
    /// </summary>
    public sealed class API
    {
        private static readonly API instance = new API();

        private API()
        {
        }

        public static API Instance
        {
            get { return instance; }
        }

        public IntPtr kCFBooleanTrue
        {
            get { return NativeMethods.kCFBooleanTrue; }
        }

        public IntPtr kCFBooleanFalse
        {
            get { return NativeMethods.kCFBooleanFalse; }
        }

        public IntPtr kCFTypeDictionaryKeyCallBacks
        {
            get { return NativeMethods.kCFTypeDictionaryKeyCallBacks; }
        }

        public IntPtr kCFTypeDictionaryValueCallBacks
        {
            get { return NativeMethods.kCFTypeDictionaryValueCallBacks; }
        }

        public int CFGetTypeID(IntPtr cf)
        {
            return NativeMethods.CFGetTypeID(cf);
        }

        public IntPtr CFArrayCreate(IntPtr allocator, IntPtr[] values, int numValues, IntPtr callBacks)
        {
            return NativeMethods.CFArrayCreate(allocator, values, numValues, callBacks);
        }

        public int CFArrayGetCount(IntPtr theArray)
        {
            return NativeMethods.CFArrayGetCount(theArray);
        }

        public IntPtr CFArrayGetValueAtIndex(IntPtr theArray, int index)
        {
            return NativeMethods.CFArrayGetValueAtIndex(theArray, index);
        }

        public void CFArrayRemoveAllValues(IntPtr theArray)
        {
            NativeMethods.CFArrayRemoveAllValues(theArray);
        }

        public int CFDataGetLength(IntPtr theData)
        {
            return NativeMethods.CFDataGetLength(theData);
        }

        public IntPtr CFDictionaryCreate(IntPtr allocator, IntPtr[] keys, IntPtr[] values, int numValues, IntPtr keyCallBacks, IntPtr valueCallBacks)
        {
            return NativeMethods.CFDictionaryCreate(allocator, keys, values, numValues, keyCallBacks, valueCallBacks);
        }

        public IntPtr CFDictionaryGetValue(IntPtr theDict, IntPtr key)
        {
            return NativeMethods.CFDictionaryGetValue(theDict, key);
        }

        public void CFDictionarySetValue(IntPtr theDict, IntPtr key, IntPtr value)
        {
            NativeMethods.CFDictionarySetValue(theDict, key, value);
        }

        public void CFDictionaryRemoveAllValues(IntPtr theDict)
        {
            NativeMethods.CFDictionaryRemoveAllValues(theDict);
        }

        public int CFDictionaryGetCount(IntPtr theDict)
        {
            return NativeMethods.CFDictionaryGetCount(theDict);
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// The CoreFoundation entry points the CF wrappers call directly. The exported callback
    /// structures (kCFType...CallBacks) are looked up once by symbol and passed by address.
    /// </summary>
    internal static class NativeMethods
    {
        internal const string CORE_FOUNDATION_DLL_PATH
            = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

        /// <summary>kCFStringEncodingUTF8.</summary>
        internal const int kCFStringEncodingUTF8 = 0x08000100;

        /// <summary>kCFNumberSInt32Type.</summary>
        internal const int kCFNumberSInt32Type = 3;

        /// <summary>kCFNumberSInt64Type.</summary>
        internal const int kCFNumberSInt64Type = 4;

        /// <summary>kCFNumberFloat64Type.</summary>
        internal const int kCFNumberFloat64Type = 6;

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFRetain(IntPtr cf);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFRelease(IntPtr cf);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CFGetTypeID")]
        private static extern IntPtr CFGetTypeIDNative(IntPtr cf);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFArrayGetTypeID();

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFStringCreateWithCString(IntPtr allocator, [MarshalAs(UnmanagedType.LPUTF8Str)] string cStr, int encoding);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFStringGetLength(IntPtr theString);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void CFStringGetCharacters(IntPtr theString, CFRange range, [Out] char[] buffer);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFNumberCreate(IntPtr allocator, IntPtr theType, ref int valuePtr);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFNumberCreate(IntPtr allocator, IntPtr theType, ref double valuePtr);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDataCreate(IntPtr allocator, byte[] bytes, IntPtr length);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CFDataGetLength")]
        private static extern IntPtr CFDataGetLengthNative(IntPtr theData);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDataGetBytePtr(IntPtr theData);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFPropertyListCreateWithData(IntPtr allocator, IntPtr data, IntPtr options, IntPtr format, IntPtr error);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFPropertyListCreateData(IntPtr allocator, IntPtr propertyList, IntPtr format, IntPtr options, IntPtr error);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CFArrayCreate")]
        private static extern IntPtr CFArrayCreateNative(IntPtr allocator, IntPtr[] values, IntPtr numValues, IntPtr callBacks);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CFArrayCreateMutable")]
        private static extern IntPtr CFArrayCreateMutableNative(IntPtr allocator, IntPtr capacity, IntPtr callBacks);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CFArrayGetCount")]
        private static extern IntPtr CFArrayGetCountNative(IntPtr theArray);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CFArrayGetValueAtIndex")]
        private static extern IntPtr CFArrayGetValueAtIndexNative(IntPtr theArray, IntPtr idx);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFArrayAppendValue(IntPtr theArray, IntPtr value);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFArrayRemoveAllValues(IntPtr theArray);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CFDictionaryCreate")]
        private static extern IntPtr CFDictionaryCreateNative(IntPtr allocator, IntPtr[] keys, IntPtr[] values, IntPtr numValues, IntPtr keyCallBacks, IntPtr valueCallBacks);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CFDictionaryCreateMutable")]
        private static extern IntPtr CFDictionaryCreateMutableNative(IntPtr allocator, IntPtr capacity, IntPtr keyCallBacks, IntPtr valueCallBacks);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CFDictionaryGetCount")]
        private static extern IntPtr CFDictionaryGetCountNative(IntPtr theDict);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDictionaryGetValue(IntPtr theDict, IntPtr key);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFDictionaryAddValue(IntPtr theDict, IntPtr key, IntPtr value);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFDictionarySetValue(IntPtr theDict, IntPtr key, IntPtr value);

        [DllImport(CORE_FOUNDATION_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFDictionaryRemoveAllValues(IntPtr theDict);

        /// <summary>CFIndex is pointer-sized natively; the wrappers below take and give int.</summary>
        public static int CFGetTypeID(IntPtr cf)
        {
            return (int)CFGetTypeIDNative(cf);
        }

        public static int CFDataGetLength(IntPtr theData)
        {
            return (int)CFDataGetLengthNative(theData);
        }

        public static IntPtr CFArrayCreate(IntPtr allocator, IntPtr[] values, int numValues, IntPtr callBacks)
        {
            return CFArrayCreateNative(allocator, values, new IntPtr(numValues), callBacks);
        }

        public static IntPtr CFArrayCreateMutable(IntPtr allocator, int capacity, IntPtr callBacks)
        {
            return CFArrayCreateMutableNative(allocator, new IntPtr(capacity), callBacks);
        }

        public static int CFArrayGetCount(IntPtr theArray)
        {
            return (int)CFArrayGetCountNative(theArray);
        }

        public static IntPtr CFArrayGetValueAtIndex(IntPtr theArray, int idx)
        {
            return CFArrayGetValueAtIndexNative(theArray, new IntPtr(idx));
        }

        public static IntPtr CFDictionaryCreate(IntPtr allocator, IntPtr[] keys, IntPtr[] values, int numValues, IntPtr keyCallBacks, IntPtr valueCallBacks)
        {
            return CFDictionaryCreateNative(allocator, keys, values, new IntPtr(numValues), keyCallBacks, valueCallBacks);
        }

        public static IntPtr CFDictionaryCreateMutable(IntPtr allocator, int capacity, IntPtr keyCallBacks, IntPtr valueCallBacks)
        {
            return CFDictionaryCreateMutableNative(allocator, new IntPtr(capacity), keyCallBacks, valueCallBacks);
        }

        public static int CFDictionaryGetCount(IntPtr theDict)
        {
            return (int)CFDictionaryGetCountNative(theDict);
        }

        [DllImport("libc", EntryPoint = "dlopen")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libc", EntryPoint = "dlsym")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        private static IntPtr library;

        /// <summary>
        /// Address of an exported CoreFoundation data symbol. The framework is opened by its path;
        /// where that path is mapped to another library (dllmap), the library is loaded through a
        /// harmless call first and the symbol is found among the loaded ones. Zero when not found.
        /// </summary>
        internal static IntPtr GetSymbol(string name)
        {
            lock (typeof(NativeMethods))
            {
                if (library == IntPtr.Zero)
                {
                    library = dlopen(CORE_FOUNDATION_DLL_PATH, 1);
                    if (library == IntPtr.Zero)
                    {
                        CFArrayGetTypeID();
                    }
                }
            }
            return dlsym(library, name);
        }

        /// <summary>&amp;kCFTypeArrayCallBacks.</summary>
        public static IntPtr kCFTypeArrayCallBacks
        {
            get { return GetSymbol("kCFTypeArrayCallBacks"); }
        }

        /// <summary>&amp;kCFTypeDictionaryKeyCallBacks.</summary>
        public static IntPtr kCFTypeDictionaryKeyCallBacks
        {
            get { return GetSymbol("kCFTypeDictionaryKeyCallBacks"); }
        }

        /// <summary>&amp;kCFTypeDictionaryValueCallBacks.</summary>
        public static IntPtr kCFTypeDictionaryValueCallBacks
        {
            get { return GetSymbol("kCFTypeDictionaryValueCallBacks"); }
        }

        /// <summary>The value of kCFBooleanTrue (the shared true object).</summary>
        public static IntPtr kCFBooleanTrue
        {
            get { return Marshal.ReadIntPtr(GetSymbol("kCFBooleanTrue")); }
        }

        /// <summary>The value of kCFBooleanFalse (the shared false object).</summary>
        public static IntPtr kCFBooleanFalse
        {
            get { return Marshal.ReadIntPtr(GetSymbol("kCFBooleanFalse")); }
        }
    }

    /// <summary>
    /// CFRange as CoreFoundation passes it by value (two CFIndex, pointer-sized).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CFRange
    {
        public IntPtr Location;
        public IntPtr Length;

        public CFRange(int location, int length)
        {
            Location = new IntPtr(location);
            Length = new IntPtr(length);
        }
    }
}

/*
 * Wraps a Core Foundation dictionary with string keys. It builds one from parallel key and value
 * arrays, reads, sets and clears entries through CFLibrary, and converts implicitly to and from
 * raw handles. Lookups and updates first turn each C# key into a new CFString, so callers never
 * pass native key strings. The nested delegates and structs follow the native callback table
 * layouts.
 */
using System;
using System.Runtime.InteropServices;
using Real = System.Double;

namespace ZALRELIN.Device.IOS.COM
{
    public class CFDictionary : CFType
    {
        public CFDictionary()
            : base()
        {
        }

        public CFDictionary(IntPtr dictionary)
            : base(dictionary)
        {
        }

        public CFDictionary(string[] keys, IntPtr[] values)
            : base()
        {
            // Only keys.Length entries are read from values, so values must be at least that long.
            // Each key reaches the native array as the handle of a new CFString.
            IntPtr[] m_keys = new IntPtr[keys.Length];
            for (int i = 0; i < keys.Length; i++)
                m_keys[i] = new CFString(keys[i]);
            // The kCFType callbacks compare keys by content, so a fresh key string finds its
            // value, and make the dictionary retain both keys and values.
            m_handle = Interop.NativeMethods.CFDictionaryCreate(IntPtr.Zero, m_keys, values, keys.Length, Interop.NativeMethods.kCFTypeDictionaryKeyCallBacks, Interop.NativeMethods.kCFTypeDictionaryValueCallBacks);
        }

        public int Length
        {
            get
            {
                return CFLibrary.CFDictionaryGetCount(m_handle);
            }
        }

        public CFType GetValue(string value)
        {
            try
            {
                // Any managed exception during the key conversion or the lookup yields a wrapper
                // with a zero handle. A key that is not in the dictionary also comes back from
                // Core Foundation as a null pointer.
                return new CFType(CFLibrary.CFDictionaryGetValue(m_handle, (CFString)value));
            }
            catch
            {
                return new CFType(IntPtr.Zero);
            }
        }

        public bool SetValue(string key, CFType value)
        {
            try
            {
                CFString Key = new CFString(key);
                // A zero handle means the native key string was not created, so no entry is set
                // and false is returned.
                if (Key.m_handle != IntPtr.Zero)
                {
                    CFLibrary.CFDictionarySetValue (m_handle, Key.m_handle, value.m_handle);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool RemoveAllValues()
        {
            try
            {
                CFLibrary.CFDictionaryRemoveAllValues(m_handle);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static implicit operator CFDictionary(IntPtr value)
        {
            return new CFDictionary(value);
        }

        public static implicit operator IntPtr(CFDictionary value)
        {
            return value.m_handle;
        }

        public static implicit operator string(CFDictionary value)
        {
            return value.ToString();
        }

        //IntPtr (void* retain)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr Retain(IntPtr allocator, IntPtr value);

        //void(void* release)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Release(IntPtr allocator, IntPtr value);

        //CFStringRef (*copyDescription)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr Copy(IntPtr value);

        //Boolean (Equal)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr Equal(IntPtr value1, IntPtr value2);

        //Hash
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr Hash(IntPtr value);

        /// <summary>
        /// Fields follow the native order version, retain, release, copy-description, equal, hash,
        /// with the delegates marshalled as function pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFDictionaryKeyCallBacks  
        {
            private int version;
            private Retain retain;
            private Release release;
            private Copy copy;
            private Equal equal;
            private Hash hash;
        }
        /// <summary>
        /// Same layout as the key callbacks without the hash slot, as in the native value callback
        /// table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFDictionaryValueCallBacks 
        {
            private int version;
            private Retain retain;
            private Release release;
            private Copy copy;
            private Equal equal;
        }

    }// class
}

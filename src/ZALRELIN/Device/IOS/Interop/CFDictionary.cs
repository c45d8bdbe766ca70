/*
 * Wraps a CoreFoundation dictionary keyed by strings. One constructor builds it from string keys
 * and pointer values, and lookups, inserts and clears each turn the string key into a CFString
 * before calling API.Instance.
 */
using System;
using ZALRELIN.Device.IOS.Interop.MobileDevice;

namespace ZALRELIN.Device.IOS.Interop
{
    public class CFDictionary : CFType
    {
        public CFDictionary()
        {
        }

        public CFDictionary(IntPtr handle)
            : base(handle)
        {
        }

        public CFDictionary(string[] keys, IntPtr[] values)
        {
            // Each key becomes a CFString handle. The count passed is keys.Length, so values must
            // hold at least that many entries, in the same order as the keys.
            IntPtr[] valKeys = new IntPtr[keys.Length];
            for (int i = 0; i < keys.Length; ++i)
            {
                valKeys[i] = new CFString(keys[i]);
            }

            this.handle = API.Instance.CFDictionaryCreate(IntPtr.Zero, valKeys,
                values, keys.Length, API.Instance.kCFTypeDictionaryKeyCallBacks,
                API.Instance.kCFTypeDictionaryValueCallBacks);
        }

		public CFType GetValue(string value)
		{
			try
			{
				// A missing key and a thrown exception both give a CFType with a zero handle,
				// since CoreFoundation returns NULL for an absent key.
				return new CFType(API.Instance.CFDictionaryGetValue(handle, new CFString(value)));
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
				CFString cfKey = new CFString(key);
				// A zero key handle means the CFString could not be made, so false is returned
				// without touching the dictionary.
				if (cfKey.handle != IntPtr.Zero)
				{
					API.Instance.CFDictionarySetValue(handle, cfKey.handle, value.handle);
					return true;
				}
				else
				{
					return false;
				}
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
                API.Instance.CFDictionaryRemoveAllValues(handle);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public int Count
        {
            get
            {
                return API.Instance.CFDictionaryGetCount(handle);
            }
        }

        public static implicit operator CFDictionary(IntPtr value)
        {
            return new CFDictionary(value);
        }

        public static implicit operator IntPtr(CFDictionary value)
        {
            return value.handle;
        }

        public static implicit operator String(CFDictionary value)
        {
            return value.ToString();
        }
    }
}

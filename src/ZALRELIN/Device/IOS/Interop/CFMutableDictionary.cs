/*
 * Wraps a CoreFoundation mutable dictionary handle. The Add overloads turn string and int
 * arguments into CFString and CFNumber wrappers, pass their handles to NativeMethods and then
 * dispose the wrappers. Reads, replacements and clearing catch exceptions and report them as a
 * zero handle or false.
 */
using System;

namespace ZALRELIN.Device.IOS.Interop
{
	public class CFMutableDictionary : CFType
	{
		public CFMutableDictionary(IntPtr handle) : base(handle)
		{
		}

		public CFMutableDictionary() : this(0)
		{
		}

		public CFMutableDictionary(int capacity)
		{
			// The key and value callbacks make the dictionary retain what is added, so entries
			// stay held after the wrappers made in the Add overloads are disposed.
			this._Handle = NativeMethods.CFDictionaryCreateMutable(IntPtr.Zero, capacity, NativeMethods.kCFTypeDictionaryKeyCallBacks, NativeMethods.kCFTypeDictionaryValueCallBacks);
		}

		public void Add(CFType key, CFType value)
		{
			// CFDictionaryAddValue leaves an existing key unchanged; SetValue is the call that
			// replaces a value.
			NativeMethods.CFDictionaryAddValue(this._Handle, key._Handle, value._Handle);
		}

		public void Add(string key, CFType value)
		{
			CFType key2 = new CFString(key);
			NativeMethods.CFDictionaryAddValue(this._Handle, key2._Handle, value._Handle);
			key2.Dispose();
		}

		public void Add(string key, string value)
		{
			CFType key2 = new CFString(key);
			CFType value2 = new CFString(value);
			this.Add(key2, value2);
			key2.Dispose();
			value2.Dispose();
		}

		public void Add(string key, int value)
		{
			CFType value2 = new CFNumber(value);
			this.Add(key, value2);
			value2.Dispose();
		}

		public CFType GetValue(string value)
		{
			CFType result;
			try
			{
				// The string argument is used as the key; a missing key yields a zero handle, and
				// so does an exception.
				result = new CFType(NativeMethods.CFDictionaryGetValue(this._Handle, new CFString(value)));
			}
			catch
			{
				result = new CFType(IntPtr.Zero);
			}
			return result;
		}

		public bool SetValue(string key, CFType value)
		{
			bool result;
			try
			{
				// Adds the key or replaces its value, and returns false only if the call throws.
				NativeMethods.CFDictionarySetValue(this._Handle, new CFString(key), value._Handle);
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public bool RemoveAllValues()
		{
			bool result;
			try
			{
				NativeMethods.CFDictionaryRemoveAllValues(this._Handle);
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public int Count
		{
			get
			{
				return NativeMethods.CFDictionaryGetCount(this._Handle);
			}
		}

		/// <summary>
		/// Implicit conversions let a raw handle and this wrapper stand in for each other, and the
		/// string conversion uses ToString.
		/// </summary>
		public static implicit operator CFMutableDictionary(IntPtr value)
		{
			return new CFMutableDictionary(value);
		}

		public static implicit operator IntPtr(CFMutableDictionary value)
		{
			return value._Handle;
		}

		public static implicit operator string(CFMutableDictionary value)
		{
			return value.ToString();
		}
	}
}

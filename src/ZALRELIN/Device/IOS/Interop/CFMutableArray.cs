/*
 * Wraps a CoreFoundation mutable array handle and calls NativeMethods for each operation. Arrays
 * made here use kCFTypeArrayCallBacks, so CoreFoundation retains each appended value; a string is
 * appended through a temporary CFString that is disposed right after. Reads at or past Count
 * return a CFType around a zero handle without calling into CoreFoundation.
 */
using System;

namespace ZALRELIN.Device.IOS.Interop
{
	public class CFMutableArray : CFType
	{
		public CFMutableArray(IntPtr handle) : base(handle)
		{
		}

		/// <summary>
		/// A capacity of 0 puts no fixed limit on the array's size.
		/// </summary>
		public CFMutableArray() : this(0)
		{
		}

		public CFMutableArray(int capacity)
		{
			this._Handle = NativeMethods.CFArrayCreateMutable(IntPtr.Zero, capacity, NativeMethods.kCFTypeArrayCallBacks);
		}

		public int Count
		{
			get
			{
				return NativeMethods.CFArrayGetCount(this._Handle);
			}
		}

		public void AddValue(CFType value)
		{
			NativeMethods.CFArrayAppendValue(this._Handle, value._Handle);
		}

		public void AddValue(string value)
		{
			using (CFString cfstring = new CFString(value))
			{
				NativeMethods.CFArrayAppendValue(this._Handle, cfstring);
			}
		}

		public CFType GetValue(int index)
		{
			if (index >= this.Count)
			{
				return new CFType(IntPtr.Zero);
			}
			return new CFType(NativeMethods.CFArrayGetValueAtIndex(this._Handle, index));
		}

		public bool RemoveAllValues()
		{
			bool result;
			try
			{
				NativeMethods.CFArrayRemoveAllValues(this._Handle);
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}
	}
}

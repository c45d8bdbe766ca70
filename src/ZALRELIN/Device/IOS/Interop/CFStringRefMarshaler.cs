/*
 * Custom marshaler that turns managed strings into CoreFoundation string references and back.
 * Null, empty and non-string objects become a zero pointer. On the way back, a zero pointer gives
 * null and any other pointer gives the text of a CFString wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.Interop
{
	public sealed class CFStringRefMarshaler : ICustomMarshaler
	{
		public IntPtr MarshalManagedToNative(object managedObj)
		{
			if (managedObj == null)
			{
				return IntPtr.Zero;
			}
			string text = managedObj as string;
			if (!string.IsNullOrEmpty(text))
			{
				// The text goes over as a UTF-8 C string.
				return NativeMethods.CFStringCreateWithCString(IntPtr.Zero, text, NativeMethods.kCFStringEncodingUTF8);
			}
			return IntPtr.Zero;
		}

		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			if (pNativeData != IntPtr.Zero)
			{
				return new CFString(pNativeData).ToString();
			}
			return null;
		}

		public void CleanUpNativeData(IntPtr pNativeData)
		{
		}

		public void CleanUpManagedData(object managedObj)
		{
		}

		/// <summary>
		/// -1 tells the runtime that the native data is not a fixed-size value type.
		/// </summary>
		public int GetNativeDataSize()
		{
			return -1;
		}

		/// <summary>
		/// The runtime finds the marshaler through this static method; one shared instance is made
		/// on the first call, and the cookie is ignored.
		/// </summary>
		public static ICustomMarshaler GetInstance(string cookie)
		{
			if (CFStringRefMarshaler._Instance == null)
			{
				CFStringRefMarshaler._Instance = new CFStringRefMarshaler();
			}
			return CFStringRefMarshaler._Instance;
		}

		private static CFStringRefMarshaler _Instance;
	}
}

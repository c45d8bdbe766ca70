/*
 * Wraps a CoreFoundation array handle, built from native pointers or read for its count and
 * elements through API.Instance calls.
 */
using System;
using ZALRELIN.Device.IOS.Interop.MobileDevice;

namespace ZALRELIN.Device.IOS.Interop
{
    public class CFArray : CFType
    {
        public CFArray()
        {
        }

        public CFArray(IntPtr handle)
            : base(handle)
        {
        }

        public CFArray(IntPtr[] values)
        {
            try
            {
                // IntPtr.Zero is passed as the allocator and callbacks. If the native call throws,
                // the handle is left zero instead of the exception propagating.
                handle = API.Instance.CFArrayCreate(IntPtr.Zero, values, values.Length, IntPtr.Zero);
            }
            catch
            {
                handle = IntPtr.Zero;
            }
        }

        public int Count
        {
            get
            {
                return API.Instance.CFArrayGetCount(handle);
            }
        }

        public CFType GetValue(int index)
        {
            // An index at or past Count gives a wrapper with a zero handle. For example, with
            // Count 3, index 3 never reaches CFArrayGetValueAtIndex.
            if (index >= this.Count)
            {
                return new CFType(IntPtr.Zero);
            }

            return new CFType(API.Instance.CFArrayGetValueAtIndex(handle, index));
        }

	   public bool RemoveAllValues()
	   {
		   try
		   {
			   // Returns true unless the native call throws.
			   API.Instance.CFArrayRemoveAllValues(handle);
			   return true;
		   }
		   catch
		   {
			   return false;
		   }
	   }
    }
}

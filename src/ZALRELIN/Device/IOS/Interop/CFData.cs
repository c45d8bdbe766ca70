/*
 * Wraps a CoreFoundation data handle, reports its byte length and whether its type ID matches, and
 * converts implicitly to and from IntPtr.
 */
using System;
using System.Runtime.InteropServices;
using ZALRELIN.Device.IOS.Interop.MobileDevice;

namespace ZALRELIN.Device.IOS.Interop
{
    public class CFData : CFType
    {
        private const string CORE_FOUNDATION_DLL_PATH
            = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";


        public CFData()
        {
        }

        public CFData(IntPtr handle)
            : base(handle)
        {
        }

        [DllImport(CORE_FOUNDATION_DLL_PATH)]
        private extern static int CFDataGetLength(IntPtr data);

        [DllImport(CORE_FOUNDATION_DLL_PATH)]
        private extern static int CFGetTypeID(IntPtr data);

        public int Length()
        {
            return API.Instance.CFDataGetLength(handle);
        }

        public bool isData()
        {
            // True only when CFGetTypeID on the handle returns 19.
            return API.Instance.CFGetTypeID(handle) == 19;
        }

        public static implicit operator CFData(IntPtr value)
        {
            return new CFData(value);
        }

        /// <summary>
        /// These conversions let a CFData be passed where an IntPtr is expected, and built from a
        /// raw handle without a cast. Converting a null CFData to IntPtr throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator IntPtr(CFData value)
        {
            return value.handle;
        }
    }
}
